/*
 * Makes WPF's stylus and touch handling re-enumerate tablets by reflecting into InputManager's
 * non-public stylus logic and invoking its RefreshTablets method. Returns true only when that
 * method was found and invoked. Missing members or any exception, including one thrown inside the
 * invoked method, give false instead of propagating.
 */
using System;
using System.Reflection;
using System.Windows.Input;

namespace Braratec.Transfer
{
    internal static class WispLogicReset
    {
        public static bool TryRestartTouch()
        {
            try
            {
                var im = InputManager.Current!;
                var managerType = im.GetType();

                // 1) 反射拿到内部 _stylusLogic
                var fld = managerType.GetField("_stylusLogic", BindingFlags.NonPublic | BindingFlags.Instance)
                          ?? managerType.GetField("stylusLogic", BindingFlags.NonPublic | BindingFlags.Instance);
                // Falls back to a non-public StylusLogic property when neither field name is
                // found.
                var logic = fld?.GetValue(im)
                            ?? managerType.GetProperty("StylusLogic", BindingFlags.NonPublic | BindingFlags.Instance)
                                ?.GetValue(im);
                if (logic == null) return false;

                // 2) 只调用 RefreshTablets
                var m = logic.GetType().GetMethod("RefreshTablets",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                if (m == null) return false;
                // Called with no arguments, so this only succeeds against a parameterless
                // RefreshTablets.
                m.Invoke(logic, null);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
