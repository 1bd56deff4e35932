/*
 * Describes a swipe from StartX, StartY to EndX, EndY, plus a Name string and the request Type;
 * every value is a plain settable property with no validation, so coordinate units are whatever
 * the creator of the request uses.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AutomationServer
{
    public class AutomationSwipeRequest : AutomationRequest
    {
        public AutomationSwipeRequest()
        {
        }

        public float StartX
        {
            set;
            get;
        }

        public float StartY
        {
            set;
            get;
        }

        public float EndX
        {
            set;
            get;
        }

        public float EndY
        {
            set;
            get;
        }

        public string Name
        {
            set;
            get;
        }

        public AutomationRequestType Type
        {
            set;
            get;
        }

        public AutomationRequestType GetRequestType()
        {
            return Type;
        }
    }
}
