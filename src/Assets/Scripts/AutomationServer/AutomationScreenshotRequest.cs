/*
 * Carries a Screenshot byte array together with the settable request Type; the class neither
 * captures nor encodes an image and only holds what callers assign.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AutomationServer
{
    public class AutomationScreenshotRequest : AutomationRequest
    {
        public AutomationScreenshotRequest()
        {                       
        }

        public AutomationRequestType Type
        {
            set;
            get;
        }

        public byte[] Screenshot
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
