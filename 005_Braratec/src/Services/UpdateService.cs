/*
 * Holds the running app's entry assembly version, read once at construction, and a settable
 * callback for update state changes.
 */
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;

using System;

namespace Braratec.Services
{
    public class UpdateService : IUpdateService
    {
        public UpdateService()
        {
            CurrentVersion = AppVersionHelper.GetEntryAssemblyVersion();
        }
        public Version CurrentVersion { get; set; }
        public Action UpdateStateChanged { get; set; }
    }
}
