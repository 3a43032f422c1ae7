/*
 * Checks that DataItem keeps open ports in data.csv in the current directory. The test switches to
 * a new temp folder so the file starts absent, then restores the previous directory and deletes
 * the folder in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SIPPortTool2.Model;
using Xunit;

namespace NorreVio.Tests.SipPortTool
{
    public class DataItemTests
    {
        [Fact]
        public void OpenPortsAreKeptInDataCsvAndReadBackInNumberOrder()
        {
            var previous = Directory.GetCurrentDirectory();
            var folder = Path.Combine(Path.GetTempPath(), "nv-sipport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            try
            {
                // Constructing a DataItem creates an empty data.csv when none exists.
                var item = new DataItem("t");
                Assert.Empty(item.OpenPortsDataArray);
                Assert.True(File.Exists("data.csv"));

                // netsh does not exist here: the ports are still written before the commands run.
                item.SaveIntoFile(new List<string> { "5060", "443" }, 5060);
                // Ports are written in the order given, comma separated, and a new DataItem reads
                // them back sorted: 5060,443 becomes 443, 5060.
                Assert.Equal("5060,443", File.ReadAllText("data.csv"));
                Assert.Equal(new[] { "443", "5060" }, new DataItem("t").OpenPortsDataArray);

                // ShowRules fails because netsh cannot run here, but the command string is still
                // recorded and ModelException is set.
                Assert.False(item.ShowRules());
                Assert.Equal("netsh.exe advfirewall firewall show rule name=CTI_SIPListener", item.ExecutedCommandString1);
                Assert.NotNull(item.ModelException);
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(folder, true);
            }
        }
    }
}
