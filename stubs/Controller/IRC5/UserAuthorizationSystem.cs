// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// The user authorization system. The stand-in has one logged-on user, the default user,
    /// who holds the one grant the pendant checks: UAS_RAPID_CURRVALUE (change current values
    /// of RAPID data).
    /// </summary>
    public class UserAuthorizationSystem
    {
        internal UserAuthorizationSystem()
        {
        }

        /// <summary>True if the logged-on user holds the grant (names compared case-insensitively).</summary>
        public bool CheckUserGrant(string grant)
        {
            return string.Equals(grant, "UAS_RAPID_CURRVALUE", StringComparison.OrdinalIgnoreCase);
        }
    }
}
