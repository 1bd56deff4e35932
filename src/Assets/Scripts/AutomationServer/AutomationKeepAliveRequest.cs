/*
 * Payload-free request whose settable Type is its only state; GetRequestType simply returns it for
 * AutomationRequest consumers.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AutomationServer
{
    public class AutomationKeepAliveRequest : AutomationRequest
    {
        public AutomationKeepAliveRequest()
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
