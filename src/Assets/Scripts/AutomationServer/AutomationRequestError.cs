/*
 * Request object carrying an ErrorMessage string alongside its AutomationRequestType;
 * GetRequestType returns whatever Type was set, so the creator must assign it.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AutomationServer
{
    public class AutomationRequestError : AutomationRequest
    {
        public AutomationRequestError() 
        {
        }        

        public string ErrorMessage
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
