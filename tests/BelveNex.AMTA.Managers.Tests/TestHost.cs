using System;
using System.IO;
using BelveNex.AMTA.Managers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelveNex.AMTA.Managers.Tests
{
    /// <summary>
    /// Does the calling program's part: each manager keeps its preferences in a folder of its own.
    /// </summary>
    internal static class TestHost
    {
        public static OperationManager NewManager()
        {
            string folder = Path.Combine(Path.GetTempPath(), "amta-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            return new OperationManager();
        }
    }
}
