/*
 * Request type carrying nothing but its AutomationRequestType, which GetRequestType hands back for
 * code working through AutomationRequest.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AutomationServer
{
    public class AutomationGetGameHierarchyRequest : AutomationRequest
    {
        public AutomationGetGameHierarchyRequest()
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
