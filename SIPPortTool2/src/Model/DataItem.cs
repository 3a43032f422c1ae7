/*
 * Keeps the list of opened ports in data.csv in the working directory and applies each change to
 * the Windows firewall and the HTTP URL reservations by running netsh.exe. The constructor reads
 * the file once. SaveIntoFile rewrites the file with the full list and then runs two netsh
 * commands that add or delete the entries for one port. ShowRules and ShowURLs run one read-only
 * netsh query each. Every call first resets the shared ExecutedCommand* properties, then fills
 * them with the command lines and the captured output, which callers read after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using System.IO;
using System.Transactions;
using System.Windows;

namespace SIPPortTool2.Model
{
    /// <summary>
    /// The DataItem model class.
    /// </summary>
    public class DataItem
    {
        /// <summary>
        /// The port list is loaded when the object is created, so any exception from reading or
        /// parsing data.csv leaves the constructor.
        /// </summary>
        public DataItem(string title)
        {
            TitleData = title;
            OpenPortsDataArray = LoadFromFile();
        }

        public string TitleData { get; private set; }
        public string CurrentPortData { get; private set; }
        public List<string> OpenPortsDataArray { get; private set; }
        /// <summary>
        /// Holds the last exception caught by SaveIntoFile, ShowRules or ShowURLs. A successful
        /// call never clears it, so read it only after a false return.
        /// </summary>
        public Exception ModelException { get; private set; }
        /// <summary>
        /// Slot 1 holds the firewall command and its output; slot 2 holds the URL ACL command and
        /// its output. ShowRules and ShowURLs fill slot 1 only.
        /// </summary>
        public string ExecutedCommandString1 { get; private set; }
        public string ExecutedCommandFeedback1{ get; private set; }
        public string ExecutedCommandString2 { get; private set; }
        public string ExecutedCommandFeedback2 { get; private set; }



        /// <summary>
        /// Returns an empty list after creating the file if it is missing, and null if the file
        /// exists but has no lines. Otherwise it returns every comma-separated token from every
        /// line, in numeric order. For example, the lines "8080,443" and "80" give "80", "443",
        /// "8080".
        /// </summary>
        private static List<string> LoadFromFile()
        {
            List<string> portList = null;

            // Check if the datafile exists
            if (!File.Exists(@"data.csv"))
            {
                // disposes automatically
                using (File.CreateText(@"data.csv")) { }

                // if it doesnt exist then return empty arraylist
                return new List<string>();
            }
            using (StreamReader file = File.OpenText(@"data.csv"))
            {
                string row;

                // Loop through each row
                while ((row = file.ReadLine()) != null)
                {
                    // Convert string "23,12" to arraystring [] {"23","12"}, then convert the arraystring into list
                    var csv_splitted = row.Split(',').ToList();
                    // The first row's token list becomes the accumulator, and later rows are
                    // appended to it.
                    if (portList == null)
                    {
                        portList = csv_splitted;
                    }
                    else
                    {
                        portList.AddRange(csv_splitted);
                    }
                }
            }

            // To ensure the sorting (which is sorted by the characters) is sorted by the number values instead
            // Convert to a int array based on the string text
            if (portList != null)
            {
                // A string sort would put "443" before "80", so the tokens are sorted as ints.
                // Each token must parse as an int. An empty token, as in "23,,12", makes
                // Convert.ToInt32 throw.
                var sorted_list = portList.Select(q => Convert.ToInt32(q)).ToList();

                // Sorting is performed
                sorted_list.Sort();

                // The int array is converted back to a string array
                portList = sorted_list.Select(x => x.ToString()).ToList();
            }

            return portList;
        }

        /// <summary>
        /// Takes ports as the complete list to persist and port as the single port to add, or to
        /// remove when add is false. It returns true whenever no exception occurred. netsh exit
        /// codes are not examined, and their text appears only in the feedback properties.
        /// </summary>
        public bool SaveIntoFile(List<string> ports, int port, bool add = true)
        {
            try
            {
                bool commandsSucceeded = false;
                // No argumentpass
                ExecutedCommandString1 = ExecutedCommandString2 = ExecutedCommandFeedback1 = ExecutedCommandFeedback2 = string.Empty;
                // data.csv is overwritten before any netsh command runs. If a later step throws,
                // the method returns false while the file already holds the new list.
                using (var scope = new TransactionScope())
                {
                    // Convert the list to a string separated by ","
                    var csv_joined = string.Join(",", ports.ToArray());

                    // Save the string (data) to the file
                    File.WriteAllText(@"data.csv", csv_joined, Encoding.UTF8);

                    // Handle windows service task (add port to firewall)
                    Process p1 = new Process();
                    p1.StartInfo.FileName = @"netsh.exe";
                    p1.StartInfo.UseShellExecute = false;
                    p1.StartInfo.RedirectStandardOutput = true;
                    p1.OutputDataReceived += p1_OutputDataReceived;
                    p1.ErrorDataReceived += p1_ErrorDataReceived;

                    //get ipadress
                    var ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(o => o.AddressFamily == AddressFamily.InterNetwork).First().ToString();
                    // ipAddress is the host's first IPv4 address. If there is none, First throws,
                    // and the catch returns false before either netsh process has started.
                    if (add) {
                        // Add Port
                        p1.StartInfo.Arguments = "advfirewall firewall add rule name=CTI_SIPListener dir=in action=allow protocol=TCP edge=no localport=" + port.ToString();
                        ExecutedCommandString1 = "netsh.exe " + p1.StartInfo.Arguments;


                        // Handle URLAcl
                        Process p2 = new Process();

                        //get worldaccount
                        var worldSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        // Translating the world SID gives the group name in the OS language, so
                        // the user argument matches the local account name.
                        var everyoneAccount = (NTAccount)worldSID.Translate(typeof(NTAccount));

                        // The reservation covers the /API/ path at ipAddress and port. For port
                        // 5060, it reserves /API/ on ipAddress at 5060 for that group.
                        p2.StartInfo.Arguments = "http add urlacl url=\"http://" + ipAddress + ":" + port + "/API/\" user=\"" + everyoneAccount.Value + "\" listen=YES";
                        ExecutedCommandString2 = "netsh.exe " + p2.StartInfo.Arguments;

                        p2.StartInfo.FileName = @"netsh.exe";
                        p2.StartInfo.UseShellExecute = false;
                        p2.StartInfo.RedirectStandardOutput = true;
                        p2.OutputDataReceived += p2_OutputDataReceived;
                        p2.ErrorDataReceived += p2_ErrorDataReceived; 
                        // p2 runs to completion here, so the URL ACL command always runs before
                        // the firewall command p1, which starts further down.
                        p2.Start();
                        p2.BeginOutputReadLine();
                        p2.WaitForExit();
                        // Parameterless WaitForExit also waits for the asynchronous output to
                        // reach its end, so all of p2's output is in Feedback2 before the handlers
                        // are removed.
                        p2.OutputDataReceived -= p2_OutputDataReceived;
                        p2.ErrorDataReceived -= p2_ErrorDataReceived;
                    }
                    else {
                        // Delete Port
                        p1.StartInfo.Arguments = "advfirewall firewall delete rule name=CTI_SIPListener  protocol=TCP localport=" + port.ToString();
                        ExecutedCommandString1 = "netsh.exe " + p1.StartInfo.Arguments;


                        // Handle URLAcl
                        Process p2 = new Process();

                       // The URL is rebuilt from the current ipAddress and port. It matches the
                       // reservation made by the add branch only while the host reports the same
                       // first IPv4 address.
                       p2.StartInfo.Arguments = "http delete urlacl url=\"http://" + ipAddress + ":" + port + "/API/\"";

                        ExecutedCommandString2 = "netsh.exe " + p2.StartInfo.Arguments;

                        p2.StartInfo.FileName = @"netsh.exe";
                        p2.StartInfo.UseShellExecute = false;
                        p2.StartInfo.RedirectStandardOutput = true;
                        p2.OutputDataReceived += p2_OutputDataReceived;
                        p2.ErrorDataReceived += p2_ErrorDataReceived;
                        p2.Start();
                        p2.BeginOutputReadLine();
                        p2.WaitForExit();
                        p2.OutputDataReceived -= p2_OutputDataReceived;
                        p2.ErrorDataReceived -= p2_ErrorDataReceived;
                    }
                    

                    // The firewall command starts only after p2 has exited.
                    p1.Start();
                    p1.BeginOutputReadLine();
                    p1.WaitForExit();
                    p1.OutputDataReceived -= p1_OutputDataReceived;
                    p1.ErrorDataReceived -= p1_ErrorDataReceived;

                    // Reaching this line means that nothing threw.
                    commandsSucceeded = true;

                    scope.Complete();
                }

                return commandsSucceeded;
            }
            catch (TransactionAbortedException Tex)
            {
                ModelException = Tex;
                return false;
            }
            catch (Exception ex)
            {
                // Both catch blocks store the exception for the caller and report false.
                ModelException = ex;
                return false;
            }
        }

        /// <summary>
        /// Lists the firewall rules named CTI_SIPListener. The fields are reset to null, and C#
        /// string concatenation treats null as empty, so the first output line has nothing in front
        /// of it. Slot 2 stays null.
        /// </summary>
        public bool ShowRules()
        {
            bool success = true;
            // No argument pass
            ExecutedCommandString1 = ExecutedCommandString2 = ExecutedCommandFeedback1 = ExecutedCommandFeedback2 = null;

            Process p1 = new Process();
            p1.StartInfo.Arguments = "advfirewall firewall show rule name=CTI_SIPListener";
            ExecutedCommandString1 = "netsh.exe " + p1.StartInfo.Arguments;

            p1.StartInfo.FileName = @"netsh.exe";
            p1.StartInfo.UseShellExecute = false;
            p1.StartInfo.RedirectStandardOutput = true;
            p1.OutputDataReceived += p1_OutputDataReceived;
            p1.ErrorDataReceived += p1_ErrorDataReceived;
            // If Start throws, for example because netsh.exe cannot be launched, the exception is
            // stored and success becomes false. The finally block detaches the handlers in both
            // cases.
            try {
                p1.Start();
                p1.BeginOutputReadLine();
                p1.WaitForExit();
            }
            catch (Exception ex) {
                ModelException = ex;
                success = false;
            }
            finally {
                p1.OutputDataReceived -= p1_OutputDataReceived;
                p1.ErrorDataReceived -= p1_ErrorDataReceived;
            }

            return success;
        }

        /// <summary>
        /// Follows the same steps as ShowRules, but lists every HTTP URL reservation on the machine
        /// into slot 1.
        /// </summary>
        internal bool ShowURLs()
        {
            bool success = true;
            // No argumentpass
            ExecutedCommandString1 = ExecutedCommandString2 = ExecutedCommandFeedback1 = ExecutedCommandFeedback2 = null;

            Process p1 = new Process();
            p1.StartInfo.Arguments = "http show urlacl";
            ExecutedCommandString1 = "netsh.exe " + p1.StartInfo.Arguments;

            p1.StartInfo.FileName = @"netsh.exe";
            p1.StartInfo.UseShellExecute = false;
            p1.StartInfo.RedirectStandardOutput = true;
            p1.OutputDataReceived += p1_OutputDataReceived;
            p1.ErrorDataReceived += p1_ErrorDataReceived;
            try
            {
                p1.Start();
                p1.BeginOutputReadLine();
                p1.WaitForExit();
            }
            catch (Exception ex)
            {
                ModelException = ex;
                success = false;
            }
            finally
            {
                p1.OutputDataReceived -= p1_OutputDataReceived;
                p1.ErrorDataReceived -= p1_ErrorDataReceived;
            }

            return success;
        }

        /// <summary>
        /// Unlike the p1 output handler, the p2 handlers append each line with no separator, so
        /// p2's lines run together. The final null adds nothing.
        /// </summary>
        private void p2_ErrorDataReceived(object sender, DataReceivedEventArgs e) => ExecutedCommandFeedback2 += e.Data;

        private void p1_ErrorDataReceived(object sender, DataReceivedEventArgs e) => ExecutedCommandFeedback1 += e.Data;

        private void p2_OutputDataReceived(object sender, DataReceivedEventArgs e) => ExecutedCommandFeedback2 += e.Data;

        /// <summary>
        /// Keeps only non-blank lines and ends each one with a newline. The null that marks the end
        /// of the stream is skipped. For example, the lines "Ok." and "" produce "Ok." followed by
        /// one newline.
        /// </summary>
        private void p1_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Data) && !string.IsNullOrEmpty(e.Data)) 
            ExecutedCommandFeedback1 = ExecutedCommandFeedback1 + e.Data + Environment.NewLine; }
    }
}
