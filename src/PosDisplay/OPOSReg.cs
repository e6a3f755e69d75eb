/*
 * Reads and writes per-device string values under the LineDisplay service key of
 * HKEY_LOCAL_MACHINE, and links serial COM ports to USB vendor and product IDs, device instance
 * names and display names. Port facts come from two sources. The first is the registry, where
 * HARDWARE\DEVICEMAP\SERIALCOMM lists port names and the Enum trees hold each instance's PortName
 * and FriendlyName. The second is WMI queries over Win32_PnPEntity, whose Name carries (COMn) and
 * whose DeviceID carries VID and PID. Most results are text, often comma- or newline-separated
 * lists, and most failures are caught and turned into "0", "", 0, false or null.
 */
using System;

using Reg = Microsoft.Win32.Registry;
using RegKey = Microsoft.Win32.RegistryKey;

using System.Management;

namespace IXVEVO
{
    class OPOSReg
    {

        //------------------------------------------------------------------------------------

#region '/** Registry 讀取旋鈕相關 **/'

        public static string GetDeviceReg(string DeviceName, string Reference)
        {
            // Reads the string value Reference from the device's subkey. A missing key, an empty
            // value or any error, including a value that is not a string, gives "0", while a
            // missing value under an existing key comes back as null.
            try
            {
                string strSubKey = "SOFTWARE\\OLEforRetail\\ServiceOPOS\\LineDisplay\\" + DeviceName;

                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
                if (rkTmp != null)
                {
                    var GetReg = (string)rkTmp.GetValue(Reference);
                    rkTmp.Close();
                    return((GetReg == "") ? "0" : GetReg);
                }
                else
                    return("0");
            }
            catch
            {
                return("0");
            }
        }


        /// <summary>
        /// Opens the device subkey for writing, creating it when absent, and stores SetValue as a
        /// string value; lack of write access to HKEY_LOCAL_MACHINE or any other error gives false.
        /// </summary>
        public static bool SetDeviceReg(string DeviceName, string Reference, string SetValue)
        {
            try
            {
                string strSubKey = "SOFTWARE\\OLEforRetail\\ServiceOPOS\\LineDisplay\\" + DeviceName;

                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey, true);
                if (rkTmp == null)
                {
                    // The key CreateSubKey returns is not used; the key is opened again with write
                    // access.
                    Reg.LocalMachine.CreateSubKey(strSubKey);
                    rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey, true);
                }
                if (rkTmp != null)
                {
                    rkTmp.SetValue(Reference, SetValue);
                    rkTmp.Close();

                    return(true);
                }
                else
                    return(false);
            }
            catch
            {
                return(false);
            }
        }

        /// <summary>
        /// Writes the Reference[i] and SetValue[i] pairs in order, so SetValue needs at least as
        /// many entries as Reference; if a write throws, the pairs before it stay written and false
        /// is returned.
        /// </summary>
        public static bool SetDeviceReg(string DeviceName, string[] Reference, string[] SetValue)
        {
            try
            {
                string strSubKey = "SOFTWARE\\OLEforRetail\\ServiceOPOS\\LineDisplay\\" + DeviceName;

                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey, true);
                if (rkTmp == null)
                {
                    Reg.LocalMachine.CreateSubKey(strSubKey);
                    rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey, true);
                }
                if (rkTmp != null)
                {
                    for (int ii = 0; ii < Reference.Length; ii++)
                        rkTmp.SetValue(Reference[ii], SetValue[ii]);

                    rkTmp.Close();
                    return(true);
                }
                else
                    return(false);
            }
            catch
            {
                return(false);
            }
        }

        public static int Protection()
        {
            var strSubKey = ".01001100\\01000001";
            RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
            if (rkTmp == null)
            {
                Reg.ClassesRoot.CreateSubKey(strSubKey);
            }

            rkTmp.SetValue("01000010",
                "01000001 01010101");
            rkTmp.Close();

            return(0);
        }

        #region Read USB Driver Num and Serial Num and PortName

        /// <summary>
        /// sVidPid gives the vendor ID in its first four characters and the product ID in its last
        /// four, so 1a2b_3c4d opens Enum\USB\VID_1a2b&amp;PID_3c4d. The result is how many instance
        /// subkeys that key has, or 0 when the key is absent or sVidPid is shorter than four
        /// characters.
        /// </summary>
        public static int USBDriverNum(string sVidPid)
        {
            try
            {
                string strSubKey = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_" +
                sVidPid.Substring(0, 4) + "&PID_" + sVidPid.Substring(sVidPid.Length - 4, 4);
                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
                if (rkTmp != null)
                {
                    var ii = rkTmp.GetSubKeyNames().Length;
                    rkTmp.Close();
                    return(ii);
                }
                else
                    return(0);
            }
            catch
            {
                return(0);
            }
        }

        /// <summary>
        /// Picks the index-th instance subkey under the VID/PID key, in the order GetSubKeyNames
        /// returns them. Its name goes into SerialNum and the PortName from its Device Parameters
        /// into PortNum. An index past the end is caught and leaves both refs as the caller passed
        /// them.
        /// </summary>
        public static void USBPortInfo(string sVidPid, int index, ref string SerialNum, ref string PortNum)
        {
            try
            {
                string strSubKey = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_" +
                sVidPid.Substring(0, 4) + "&PID_" + sVidPid.Substring(sVidPid.Length - 4, 4);
                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
                if (rkTmp != null)
                {
                    SerialNum = rkTmp.GetSubKeyNames()[index];
                    rkTmp.Close();

                    rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey + "\\" + SerialNum + "\\Device Parameters");
                    if (rkTmp != null)
                    {
                        PortNum = (string)rkTmp.GetValue("PortName");
                        rkTmp.Close();
                    }
                    else
                        PortNum = "";
                }
                else
                {
                    SerialNum = PortNum = "";
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Looks for Port among the value data in SERIALCOMM and passes the text after its first
        /// three characters, 12 for COM12, to PosDisplayTools.ToInt; a port that is not listed, or
        /// any error, gives 0.
        /// </summary>
        public static int CheckConnectedPort(string Port)
        {
            var strSubKey = "HARDWARE\\DEVICEMAP\\SERIALCOMM";
            try
            {
                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
                if (rkTmp != null)
                {
                    string[] ValueName = rkTmp.GetValueNames();

                    for (int ii = 0; ii < ValueName.Length; ii++)
                    {
                        var PortName = (string)rkTmp.GetValue(ValueName[ii]);
                        if (PortName == Port)
                        {
                            rkTmp.Close();
                            return(PosDisplayTools.ToInt(PortName.Substring(3)));
                        }
                    }
                    rkTmp.Close();
                }
                return(0);
            }
            catch
            {
                return(0);
            }
        }

        /// <summary>
        /// Builds a comma-terminated list of COMn:vid_pid entries from WMI, one for each entity
        /// whose Name contains (COM and whose upper-cased DeviceID holds both VID and PID, with the
        /// IDs lower-cased. The per-object catch skips entities with missing properties, and an
        /// empty string means nothing matched or the query failed.
        /// </summary>
        public static String GetIDandPort_PnP()
        {
            String StrIDPort = "";
            try
            {
                ManagementObjectSearcher searcher = new
                    ManagementObjectSearcher("select * from Win32_PnPEntity");
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject obj in collection)
                {
                    try
                    {
                        if (obj.Properties["Name"].Value.ToString().Contains("(COM"))
                        {
                            String ID = obj.Properties["DeviceID"].Value.ToString().ToUpper();
                            String Name = obj.Properties["Name"].Value.ToString();
                            // Name is cut at its first COM, so a Name of Serial Device (COM5)
                            // becomes COM5), and the entry takes the text before ')', COM5.
                            Name = Name.Substring(Name.IndexOf("COM"));
                            if (ID.Contains("VID") && ID.Contains("PID") && Name.Contains(")"))
                            {
                                // The +4 skips VID_ or PID_, so a DeviceID starting
                                // USB\VID_1A2B&PID_3C4D yields 1a2b_3c4d.
                                StrIDPort += Name.Substring(0, Name.IndexOf(")")) + ":" +
                                    ID.Substring(ID.IndexOf("VID") + 4, 4).ToLower() + "_" +
                                    ID.Substring(ID.IndexOf("PID") + 4, 4).ToLower() + ",";
                            }
                        }
                    }
                    catch
                    { }
                }
                searcher.Dispose();
            }
            catch
            { }
            return(StrIDPort);
        }

        /// <summary>
        /// Registry counterpart of GetIDandPort_PnP with the same COMn:vid_pid, output. It first
        /// gathers the port names in SERIALCOMM, then walks every instance under Enum\USB and adds
        /// an entry when the instance's PortName is one of them. Instances without a PortName are
        /// skipped, and any error ends the walk but keeps the entries found so far.
        /// </summary>
        public static String GetIDandPort_REG()
        {
            String StrIDPort = "";
            String PortList = "";
            String FullPort = "";
            String[] StrSplit = { "," };
            try
            {
                var strSubKey = "HARDWARE\\DEVICEMAP\\SERIALCOMM";
                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
                if (rkTmp != null)
                {
                    String[] ValueName = rkTmp.GetValueNames();

                    for (int ii = 0; ii < ValueName.Length; ii++)
                    {
                        PortList += (string)rkTmp.GetValue(ValueName[ii]) + ",";
                    }
                    rkTmp.Close();
                }

                // Joining with commas and splitting again with empty entries removed gives a plain
                // array of the listed ports; an absent SERIALCOMM key leaves it empty, so nothing
                // is reported.
                String[] Port = PortList.Split(StrSplit, StringSplitOptions.RemoveEmptyEntries);

                strSubKey = "SYSTEM\\CurrentControlSet\\Enum\\USB";
                rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
                if (rkTmp != null)
                {
                    var VID_PID = rkTmp.GetSubKeyNames();
                    rkTmp.Close();

                    foreach (string Vid_Pid in VID_PID)
                    {
                        rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey + "\\" + Vid_Pid);
                        if (rkTmp != null)
                        {
                            var subID = rkTmp.GetSubKeyNames();
                            rkTmp.Close();

                            foreach (string ID in subID)
                            {
                                rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey + "\\" + Vid_Pid + "\\" + ID + "\\Device Parameters");
                                if (rkTmp != null)
                                {
                                    if (rkTmp.GetValue("PortName") == null)
                                    {
                                        rkTmp.Close();
                                        continue;
                                    }
                                    FullPort = (string)rkTmp.GetValue("PortName");

                                    for (int ii = 0; ii < Port.Length; ii++)
                                    {
                                        // Key names look like VID_1A2B&PID_3C4D: characters 4 to 7
                                        // are the vendor ID, and the product ID is the four
                                        // characters after PID_, which is found
                                        // case-insensitively.
                                        if (FullPort == Port[ii])
                                            StrIDPort += Port[ii] + ":" + Vid_Pid.Substring(4, 4).ToLower() + "_" +
                                                Vid_Pid.Substring(Vid_Pid.IndexOf("PID", StringComparison.OrdinalIgnoreCase) + 4, 4).ToLower() + ",";
                                    }
                                    rkTmp.Close();
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
            return(StrIDPort);
        }
        #endregion

 		/// <summary>
 		/// Lists COM ports from WMI as COMn : name, where name is the Name text before the space
 		/// that precedes (COM. Bluetooth entities whose DeviceID holds VID get a BEL character
 		/// appended as a marker, other Bluetooth entities are left out, and entities whose DeviceID
 		/// cannot be read are listed unmarked.
 		/// </summary>
 		public static string[] GetPortName()
        {
            String[] StrSplit = { "\n" };
            String StrList = "";

            try
            {
                ManagementObjectSearcher searcher = new
                    ManagementObjectSearcher("select * from Win32_PnPEntity");
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject obj in collection)
                {
                    try
                    {
                        String sName = obj.Properties["Name"].Value.ToString();
                        String BT = "";
                        if (sName.Contains("(COM"))
                        {
                            try
                            {
                                String ID = obj.Properties["DeviceID"].Value.ToString().ToUpper();
                                if (ID.Contains("VID") && ID.Contains("BTHENUM"))
                                    BT = "\u0007";
                                else if (ID.Contains("BTHENUM"))
                                    continue;
                            }
                            catch
                            { }

                            // For a Name of Serial Device (COM5), ii points at '(', jj is COM5),
                            // and dropping its last character gives COM5, which assumes ')' ends
                            // the Name; sName.Substring(0, ii - 1) gives Serial Device.
                            int ii = sName.IndexOf("(COM");
                            String jj = sName.Substring(ii + 1);
                            StrList += (jj.Substring(0, jj.Length - 1) + " : " + sName.Substring(0, ii - 1) + BT + "\n");
                        }
                    }
                    catch
                    { }
                }
                searcher.Dispose();
            }
            catch
            { }
            return(StrList.Split(StrSplit, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Lists COM ports as vid_pid#serial@COMn : name, BEL-marked for Bluetooth and sorted by
        /// port number; entities without VID get 0000_0000#00000000. It returns null when the WMI
        /// query, the port-number conversion or the sort fails.
        /// </summary>
        public static string[] GetPortInf()
        {
            String[] StrSplit = { "\n" };
            String StrList = "";
            String StrList2 = "";
            try
            {
                ManagementObjectSearcher searcher = new
                    ManagementObjectSearcher("select * from Win32_PnPEntity");
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject obj in collection)
                {
                    try
                    {
                        String sName = obj.Properties["Name"].Value.ToString();
                        String BT = "";
                        String sID = "";
                        String sEnd = "";
                        if (sName.Contains("(COM"))
                        {
                            try
                            {
                                sID = obj.Properties["DeviceID"].Value.ToString().ToUpper();
                                if (sID.Contains("VID"))
                                {
                                    if (sID.Contains("BTHENUM"))
                                        BT = "\u0007";
                                    // sEnd is the DeviceID text from nine characters after PID,
                                    // past PID_xxxx and the separator, so
                                    // USB\VID_1A2B&PID_3C4D\A1B2 gives A1B2; text that contains &
                                    // is replaced with 00000000.
                                    sEnd = sID.Substring(sID.IndexOf("PID") + 9);
                                    sEnd = sEnd.Contains("&") ? "00000000" : sEnd;
                                    sID = sID.Substring(sID.IndexOf("VID") + 4, 4) + "_" +
                                            sID.Substring(sID.IndexOf("PID") + 4, 4) + '#' +
                                            sEnd;
                                }
                                else
                                {
                                    if (sID.Contains("BTHENUM"))
                                        continue;
                                    sID = "0000_0000#00000000";
                                }
                            }
                            catch
                            { }

                            int ii = sName.IndexOf("(COM");
                            String sEnd1 = sName.Substring(ii + 1); //sEnd1 = "COM4)"
                            sEnd1 = sEnd1.Substring(0, sEnd1.Length - 1); //sEnd1 = "COM4"
                            StrList += (sID + "@" + sEnd1 + " : " + sName.Substring(0, ii - 1) + BT + "\n");
                            // StrList2 gets the bare port name of each entry added to StrList, in
                            // step, so index i of both lists describes the same port.
                            StrList2 += (sEnd1 + "\n");
                        }
                    }
                    catch
                    { }
                }
                searcher.Dispose();
            }
            catch
            {
                return(null);
            }
            String[] aStrCOM = StrList.Split(StrSplit, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // PosDisplayTools.ToInt turns the port names into sort keys. The bubble sort below
                // moves smaller keys forward and swaps aStrCOM in step, so keys 7, 3, 12 put their
                // entries in the order 3, 7, 12.
                int[] aintCOM = PosDisplayTools.ToInt(StrList2.Split(StrSplit, StringSplitOptions.RemoveEmptyEntries));
                for (int ii = 0; ii < aintCOM.Length; ii++)
                {
                    for (int jj = aintCOM.Length - 1; jj > ii; jj--)
                        if (aintCOM[jj] < aintCOM[jj - 1])
                        {
                            var sTmp = aintCOM[jj];
                            aintCOM[jj] = aintCOM[jj - 1];
                            aintCOM[jj - 1] = sTmp;

                            var sTmp2 = aStrCOM[jj];
                            aStrCOM[jj] = aStrCOM[jj - 1];
                            aStrCOM[jj - 1] = sTmp2;
                        }
                }
                return(aStrCOM);
            }
            catch
            {
                return(null);
            }
        }

       /// <summary>
       /// Returns the first matching entity's upper-cased DeviceID from VID through the four PID
       /// digits, such as VID_1A2B&amp;PID_3C4D; the length IndexOf(PID) - IndexOf(VID) + 8 covers
       /// PID_ and four digits. The result is empty when nothing matches.
       /// </summary>
       public static string GetPortID(string Port)
        {
            // Appending ')' makes COM1 match (COM1) but not (COM10).
            Port += ")";
            try
            {
                ManagementObjectSearcher searcher = new
                    ManagementObjectSearcher("select * from Win32_PnPEntity");
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject obj in collection)
                {
                    try
                    {
                        if (obj.Properties["Name"].Value.ToString().Contains(Port))
                        {
                            String ID = obj.Properties["DeviceID"].Value.ToString().ToUpper();
                            if (ID.Contains("VID") && ID.Contains("PID"))
                            {
                                searcher.Dispose();
                                return(ID.Substring(ID.IndexOf("VID"), ID.IndexOf("PID") - ID.IndexOf("VID") + 8));
                            }
                        }
                    }
                    catch
                    { }
                }
                searcher.Dispose();
            }
            catch
            { }

            return("");
        }

        /// <summary>
        /// sVID_PID is vid_pid text: characters 0 to 3 are the vendor ID and 5 to 8 the product ID.
        /// Both are searched for as substrings of the upper-cased DeviceID, so their hex letters
        /// must be upper case to match. The result is COMn from the first matching entity's Name,
        /// taken from its first COM up to its first ')', or an empty string.
        /// </summary>
        public static string GetIDPort(string sVID_PID)
        {
            try
            {
                String sVID = sVID_PID.Substring(0, 4);
                String sPID = sVID_PID.Substring(5, 4);
                ManagementObjectSearcher searcher = new
                    ManagementObjectSearcher("select * from Win32_PnPEntity");
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject obj in collection)
                {
                    try
                    {
                        if (obj.Properties["Name"].Value.ToString().Contains("COM"))
                        { 
                            String ID = obj.Properties["DeviceID"].Value.ToString().ToUpper();
                            String Name = obj.Properties["Name"].Value.ToString();
                            if (ID.Contains("VID") && ID.Contains("PID") && ID.Contains(sVID) && ID.Contains(sPID))
                            {
                                searcher.Dispose();
                                return(Name.Substring(Name.IndexOf("COM"), Name.IndexOf(")") - Name.IndexOf("COM")));
                            }
                        }
                    }
                    catch
                    { }
                }
                searcher.Dispose();

            }
            catch
            { }

            return("");
        }

        /// <summary>
        /// Reverse lookup that walks every instance under Enum\USB and returns the name of the
        /// VID/PID key, such as VID_1A2B&amp;PID_3C4D, whose instance has a PortName equal to Port;
        /// the result is an empty string when none does or on error.
        /// </summary>
        public static string USBPortInfo(string Port)
        {
            var strSubKey = "SYSTEM\\CurrentControlSet\\Enum\\USB";
            try
            {
                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
                if (rkTmp != null)
                {
                    string[] Vid_Pid = rkTmp.GetSubKeyNames();
                    rkTmp.Close();

                    foreach (string strVid_Pid in Vid_Pid)
                    {
                        rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey + '\\' + strVid_Pid);
                        if (rkTmp != null)
                        {
                            string[] SerialNum = rkTmp.GetSubKeyNames();
                            rkTmp.Close();

                            foreach (string strSerialNum in SerialNum)
                            {
                                rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey + '\\' + strVid_Pid + '\\' + strSerialNum + "\\Device Parameters");
                                if (rkTmp != null)
                                {
                                    if (Port == (string)rkTmp.GetValue("PortName"))
                                    {
                                        rkTmp.Close();
                                        return(strVid_Pid);
                                    }
                                    rkTmp.Close();
                                }
                            }
                        }
                    }
                }
                return("");
            }
            catch
            {
                return("");
            }

        }
  
        /// <summary>
        /// Finds the FriendlyName of the instance whose PortName equals Port, searching Enum\USB,
        /// then ACPI, PCI and BTHENUM through recursive calls that set strSubKey to the next tree.
        /// The name is cut before its first '(' when that is not at the start, so Serial Device
        /// (COM5) gives Serial Device with its trailing space. If no tree has the port, the result
        /// is an empty string.
        /// </summary>
        public static String GetFriendlyName(String Port, String strSubKey = "SYSTEM\\CurrentControlSet\\Enum\\USB")
        {
            String Name = "";
            try
            {
                RegKey rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey);
                if (rkTmp != null)
                {
                    String[] Vid_Pid = rkTmp.GetSubKeyNames();
                    rkTmp.Close();

                    foreach (String strVid_Pid in Vid_Pid)
                    {
                        rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey + '\\' + strVid_Pid);
                        if (rkTmp != null)
                        {
                            String[] SerialNum = rkTmp.GetSubKeyNames();
                            rkTmp.Close();

                            foreach (String strSerialNum in SerialNum)
                            {
                                rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey + '\\' + strVid_Pid + '\\' + strSerialNum + "\\Device Parameters");
                                if (rkTmp != null)
                                {
                                    if (Port == (string)rkTmp.GetValue("PortName"))
                                    {
                                        rkTmp.Close();
                                        rkTmp = Reg.LocalMachine.OpenSubKey(strSubKey + '\\' + strVid_Pid + '\\' + strSerialNum);
                                        Name = (String)rkTmp.GetValue("FriendlyName");
                                        rkTmp.Close();
                                        if (Name.IndexOf('(') > 0) Name = Name.Substring(0, Name.IndexOf('('));
                                        // Bluetooth names get a trailing BEL marker, plus a
                                        // leading * when the device key name contains PID.
                                        if (strSubKey == "SYSTEM\\CurrentControlSet\\Enum\\BTHENUM")
                                            Name = (strVid_Pid.Contains("PID")?"*":"") + Name + "\u0007";
                                        return (Name);
                                    }
                                    rkTmp.Close();
                                }
                            }
                        }
                    }
                }
                // Only these three exact paths chain onward; BTHENUM or any other strSubKey ends
                // the search.
                if (strSubKey == "SYSTEM\\CurrentControlSet\\Enum\\USB")
                    Name = GetFriendlyName(Port, "SYSTEM\\CurrentControlSet\\Enum\\ACPI");
                else if (strSubKey == "SYSTEM\\CurrentControlSet\\Enum\\ACPI")
                    Name = GetFriendlyName(Port, "SYSTEM\\CurrentControlSet\\Enum\\PCI");
                else if (strSubKey == "SYSTEM\\CurrentControlSet\\Enum\\PCI")
                    Name = GetFriendlyName(Port, "SYSTEM\\CurrentControlSet\\Enum\\BTHENUM");

                return (Name);
            }
            catch
            {
                return (Name);
            }
        }
        #endregion
    }

}
