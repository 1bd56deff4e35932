/*
 * Describes a tap at X, Y with a Name and the request Type; every property is a plain settable
 * value with no checks.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AutomationServer
{
    public class AutomationTapRequest : AutomationRequest
    {
        public AutomationTapRequest()
        {
        }

        public string Name
        {
            set;
            get;
        }

        public float X
        {
            set;
            get;
        }

        public float Y
        {
            set;
            get;
        }

        /// <summary>
        /// Held as a string rather than a bool; this class does no parsing of it, so its meaning is
        /// up to whoever handles the tap.
        /// </summary>
        public string ShouldConvertFromWorldCoordinates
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
