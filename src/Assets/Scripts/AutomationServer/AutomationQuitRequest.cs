/*
 * Holds only a settable AutomationRequestType and returns it from GetRequestType; it carries no
 * other data for the quit action.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AutomationServer
{
    public class AutomationQuitRequest : AutomationRequest
    {
        public AutomationQuitRequest()
        {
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
