// Part of the stand-in for the robot controller (a device): in memory, for the pendant screens.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// The user authorization system. The stand-in has one logged-on user, the default user,
    /// who holds the grants listed in <see cref="DefaultGrants"/>.
    /// </summary>
    public class UserAuthorizationSystem
    {
        /// <summary>The grants of the default user.</summary>
        public static readonly string[] DefaultGrants = new string[]
        {
            "UAS_RAPID_CURRVALUE",   // change current values of RAPID data
            "UAS_RAPID_EDIT",        // edit RAPID code
            "UAS_RAPID_MODPOS",      // modify positions
            "UAS_RAPID_DEBUG",       // set PP, step, run service routines
            "UAS_RAPID_LOADPROGRAM", // load/unload/delete modules
            "UAS_RAPID_SAVEPROGRAM", // save modules
        };

        private readonly object _lock = new object();
        private readonly HashSet<string> _grants = new HashSet<string>(DefaultGrants, StringComparer.OrdinalIgnoreCase);

        internal UserAuthorizationSystem()
        {
        }

        /// <summary>True if the logged-on user holds the grant (names compared case-insensitively).</summary>
        public bool CheckUserGrant(string grant)
        {
            if (string.IsNullOrEmpty(grant))
            {
                return false;
            }
            lock (_lock)
            {
                return _grants.Contains(grant);
            }
        }
    }
}
