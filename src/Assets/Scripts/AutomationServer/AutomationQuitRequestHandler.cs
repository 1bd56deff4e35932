/*
 * HandleRequest calls Application.Quit, which closes the player but is ignored when running inside
 * the Unity editor.
 */
using UnityEngine;

namespace Assets.Scripts.AutomationServer
{
    internal class AutomationQuitRequestHandler
    {
        public AutomationQuitRequestHandler()
        {
        }

        public void HandleRequest()
        {
            Application.Quit();
        }
    }
}
