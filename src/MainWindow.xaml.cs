/*
 * Provides a WPF window that walks an SNMP agent's OID subtree with SnmpSharpNet and shows each
 * value found as a numbered, timestamped row in a log box. A Start click copies the control values
 * into fields, saves them to an ini file and runs SNMPWalk on a BackgroundWorker. The walk polls
 * the shared pause flag and cancellation between requests, hands each batch of rows to the UI
 * thread through ReportProgress, and RunWorkerCompleted then restores the button. On load the
 * window restores the ini settings, reads this machine's details through WMI and sends them as an
 * encrypted JSON record in an HTTP GET on a separate thread. The log can be exported to a text
 * file, and settings are saved again on export and on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using SnmpSharpNet;
using Oid = SnmpSharpNet.Oid;

namespace SNMPTester
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Class level variables

        /// <summary>
        /// Created fresh for each scan in btnScan_Click. The Stop branch calls CancelAsync on it,
        /// so Stop only has meaning after a Start has assigned it.
        /// </summary>
        BackgroundWorker _bgw;
        /// <summary>
        /// Target agent address, parsed from tbIP when a scan starts. The worker uses it both as
        /// the request target and as the prefix of every row.
        /// </summary>
        IPAddress _ipa;
        /// <summary>
        /// Batch buffer that the walk fills with rows, hands to ReportProgress and then empties. It
        /// is also reset at the start of each walk.
        /// </summary>
        String _log = "";
        String _rootOid;
        String _community;
        /// <summary>
        /// Case-insensitive filter text. An empty value keeps every row; otherwise only rows whose
        /// value contains it are kept.
        /// </summary>
        String _search;
        /// <summary>
        /// Holds the chosen version caption. The walk treats "V1" as SNMPv1 and any other text as
        /// SNMPv2.
        /// </summary>
        String _version;
        /// <summary>
        /// Used only for the build timestamp in the title; log rows build their own millisecond
        /// format inline.
        /// </summary>
        String _dateFormat = "yyyy-MM-dd HH:mm:ss";
        String _build;
        string _path;
        /// <summary>
        /// Set from the Pause check box on the UI thread and polled by the worker at the top of
        /// each request pass.
        /// </summary>
        bool _paused;
        /// <summary>
        /// Incremented by every LogEvent call, including calls with an empty message, and reset to
        /// 0 by Clear.
        /// </summary>
        int _rows = 0;
        /// <summary>
        /// WMI connection and query timeout in milliseconds, used by GetWMIInfo.
        /// </summary>
        int _timeout = 1000;
        /// <summary>
        /// Pause in milliseconds after each request, parsed from tbDelay. A value of 0 sends
        /// requests back to back.
        /// </summary>
        int _delay;
        String _appName;
        /// <summary>
        /// IPv4 addresses of this host, found at load. IPv6 addresses are filtered out by the
        /// AddressFamily test.
        /// </summary>
        List<IPAddress> _localIPs;
        /// <summary>
        /// Running row number for the current scan, reset at each start. The worker increments it
        /// and the UI thread reads it for the status text.
        /// </summary>
        int _lineCount = 0;
        /// <summary>
        /// Startup record filled in Window_Loaded and serialized by LogAppInfo.
        /// </summary>
        DTAppInfo _dtAppInfo;
        #endregion Class level variables

        public MainWindow()
        {
            // Builds the XAML controls that every handler below reads and writes.
            InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Runs once when the window loads. It stamps the title, restores settings, then collects
        /// host details and sends a Startup record. An exception stops the sequence at that step
        /// and is written to the log, so later fields of _dtAppInfo stay unset, and no record is
        /// sent if the failure comes before LogAppInfo.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                String location = Assembly.GetEntryAssembly().Location;
                _path = Path.GetDirectoryName(location);
                // The executable path is rebuilt from the process name in the entry assembly's
                // folder. Its last write time becomes the build stamp shown in the title.
                String filePath = Path.Combine(_path, Process.GetCurrentProcess().ProcessName + ".exe");
                FileInfo fileInfo = new FileInfo(filePath);

                _build = fileInfo.LastWriteTime.ToString(_dateFormat);
                this.Title = this.Title + " Build: " + _build;

                // Settings are restored after the title is set and before the record below is
                // built. OpenSettings only sets controls and window geometry.
                OpenSettings();

                // _path is reassigned here, so the assembly folder used above and this base
                // directory serve different steps.
                _path = AppDomain.CurrentDomain.BaseDirectory;
                // FriendlyName loses ".vshost" and ".exe", so "SNMPTester.vshost.exe" and
                // "SNMPTester.exe" both become "SNMPTester". The version file is then looked up as
                // that name plus ".exe" in the base directory.
                _appName = AppDomain.CurrentDomain.FriendlyName.Replace(".vshost", "").Replace(".exe", "");
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(_path + _appName + ".exe");
                // _build now changes from the timestamp to the product version. The title keeps
                // the timestamp it already received.
                _build = fileVersionInfo.ProductVersion;

                _localIPs = Dns.GetHostAddresses(Dns.GetHostName()).Where(o => o.AddressFamily == AddressFamily.InterNetwork).ToList();

                _dtAppInfo = new DTAppInfo();
                _dtAppInfo.AppName = _appName;
                _dtAppInfo.AppPath = _path;
                _dtAppInfo.BuildVersion = _build;
                _dtAppInfo.DeviceName = Environment.MachineName;
                _dtAppInfo.ADUsername = Environment.UserName;
                // Joins the addresses with "; ", so two addresses A and B give "A; B; ". The step
                // below trims the trailing separator to "A; B".
                for (int i = 0; i < _localIPs.Count; i++)
                {
                    _dtAppInfo.LocalIPAddress += _localIPs[i].ToString() + "; ";
                }
                // With no IPv4 addresses, LocalIPAddress is still null here and stays null.
                if (_dtAppInfo.LocalIPAddress != null && _dtAppInfo.LocalIPAddress.EndsWith("; "))
                {
                    _dtAppInfo.LocalIPAddress = _dtAppInfo.LocalIPAddress.Substring(0, _dtAppInfo.LocalIPAddress.Length - 2);
                }
                // A throwaway Device pointed at the loopback address lets GetWMIInfo query this
                // machine's own WMI, and its fields are copied into _dtAppInfo below. GetWMIInfo
                // swallows its own errors, so fields it could not read stay null.
                Device dev = new Device();
                dev.IPAddress = "127.0.0.1";
                GetWMIInfo(dev);
                _dtAppInfo.ChassisType = dev.ChassisType;
                // Records this method's full name, SNMPTester.MainWindow.Window_Loaded, as the
                // event source.
                _dtAppInfo.EventSource = MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                // Resolves the loopback address to a host name. dev.FQDN was never set, so the "
                // (Locked)" suffix that GetWMIInfo adds only to a non-empty FQDN cannot appear
                // here.
                _dtAppInfo.FQDN = Dns.GetHostEntry(dev.IPAddress).HostName;
                _dtAppInfo.MACAddress = dev.MACAddress;
                _dtAppInfo.Manufacturer = dev.Manufacturer;
                _dtAppInfo.Model = dev.Model;
                _dtAppInfo.Vendor = dev.Vendor;
                _dtAppInfo.Domain = dev.Domain;
                _dtAppInfo.DeviceType = dev.DeviceType;
                // The send runs on its own thread inside LogAppInfo, so the window does not wait
                // for the server.
                LogAppInfo("Startup");
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Empties the log box and the LogEvent counter. _lineCount keeps its value until the next
        /// scan starts.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tbLog.Text = "";
                _rows = 0;
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Start and Stop share this button, and the caption tells them apart. Starting validates
        /// the IP and delay, saves settings, copies the control values into fields and launches a
        /// new worker. Stopping disables the button and asks the worker to cancel.
        /// </summary>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tbBtnScan.Text != "Stop Scan" && !IPAddress.TryParse(tbIP.Text, out _ipa))
                {
                    LogEvent("Not a valid IP Address");
                    return;
                }

                // The delay must parse as a whole number of milliseconds before a scan can start.
                if (tbBtnScan.Text != "Stop Scan" && !int.TryParse(tbDelay.Text, out _delay))
                {
                    LogEvent("Not a valid delay");
                    return;
                }

                // The button caption decides whether this click starts or stops a scan. The IP and
                // delay checks above only run when it starts one.
                if (tbBtnScan.Text == "Stop Scan")
                {
                    tbBtnScan.Text = "Start Scan";
                    LogEvent("Stopping Scan...");
                    tbStatus.Text = "Stopping Scan";
                    // CancelAsync only sets a flag. The worker may still be waiting on a request,
                    // so the Finished message comes later, from RunWorkerCompleted, which also
                    // enables the button again for the next scan.
                    btnScan.IsEnabled = false;
                    _bgw.CancelAsync();
                }
                else
                {
                    tbBtnScan.Text = "Stop Scan";
                    // Settings are written before the worker starts, so the ini holds the values
                    // of the last started scan.
                    SaveSettings();

                    LogEvent("Starting Scan on " + tbIP.Text + " (" + tbRootOid.Text + ")");
                    _lineCount = 0;
                    tbStatus.Text = "Scanning SNMP";

                    _bgw = new BackgroundWorker();
                    _bgw.DoWork += _bgw_DoWork;
                    _bgw.RunWorkerCompleted += _bgw_RunWorkerCompleted;
                    _bgw.ProgressChanged += _bgw_ProgressChanged;

                    // The worker reads only these fields, never the controls, so the values are
                    // copied here on the UI thread before RunWorkerAsync. The address is parsed
                    // again, and TryParse above has already shown that it parses.
                    _ipa = IPAddress.Parse(tbIP.Text);
                    _community = tbCommunity.Text;
                    _rootOid = tbRootOid.Text;
                    _search = tbSearch.Text;
                    // The version caption comes from the combo box's shown item, and SNMPWalk
                    // compares it with "V1".
                    _version = cbbVersion.SelectionBoxItem.ToString();
                    // Both flags must be set before RunWorkerAsync: BackgroundWorker throws on
                    // ReportProgress without WorkerReportsProgress and on CancelAsync without
                    // WorkerSupportsCancellation.
                    _bgw.WorkerReportsProgress = true;
                    _bgw.WorkerSupportsCancellation = true;
                    _bgw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread. It appends the rows that the walk passes with the event to the
        /// log box.
        /// </summary>
        void _bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // UserState carries the batch string from the walk. It is empty when a request
                // produced no rows, and AppendText then adds nothing.
                tbLog.AppendText((String)e.UserState);
                tbLog.ScrollToEnd();
                // Shows the running total of numbered rows, which counts error rows as well as
                // data rows.
                tbStatus.Text = "Read " + _lineCount.ToString() + " rows";
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread once DoWork returns, whether the walk reached its end, returned on
        /// cancel or stopped on an exception. It resets the caption and re-enables the button that
        /// Stop disabled.
        /// </summary>
        void _bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                tbStatus.Text = "Finished Scan - " + _lineCount.ToString() + " rows";
                LogEvent("Finished Scan - " + _lineCount.ToString() + " rows");
                tbBtnScan.Text = "Start Scan";
                btnScan.IsEnabled = true;
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and must not touch controls, so the walk reaches the UI
        /// only through ReportProgress.
        /// </summary>
        void _bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            SNMPWalk((BackgroundWorker)sender);
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Walks the subtree the same way as SNMPWalk, but sends GetNext for both versions and
        /// writes rows without a running number. On an exception it reports only the error text,
        /// without the rows still pending in _log.
        /// </summary>
        void SNMPWalk2(BackgroundWorker vSender)
        {
            UdpTarget target = null;
            try
            {
                _log = "";
                OctetString community = new OctetString(_community);
                AgentParameters param = new AgentParameters(community);

                if (_version == "V1")
                {
                    param.Version = SnmpVersion.Ver1;
                }
                else
                {
                    param.Version = SnmpVersion.Ver2;
                }

                Oid rootOid = new Oid(_rootOid);
                Oid lastOid = (Oid)rootOid.Clone();
                // Agent on UDP port 161; 2000 and 3 are the timeout and retry count passed to
                // UdpTarget.
                target = new UdpTarget(_ipa, 161, 2000, 3);
                Pdu pdu = new Pdu(PduType.GetNext);

                while (lastOid != null)
                {
                    while (_paused && !vSender.CancellationPending)
                    {
                        Thread.Sleep(50);
                    }

                    // An id of 0 stays 0; any other id goes up by one each pass, so successive
                    // requests carry different ids.
                    if (pdu.RequestId != 0)
                    {
                        pdu.RequestId += 1;
                    }

                    pdu.VbList.Clear();
                    pdu.VbList.Add(lastOid);
                    SnmpPacket response;
                    if (_version == "V1") response = (SnmpV1Packet)target.Request(pdu, param);
                    else response = (SnmpV2Packet)target.Request(pdu, param);

                    if (response != null)
                    {
                        if (response.Pdu.ErrorStatus != 0)
                        {
                            _log += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Error: PDU Error status!=0: " + _ipa.ToString() + " : " + response.Pdu.ErrorStatus + " : " + response.Pdu.ErrorIndex.ToString() + "\n";
                            lastOid = null;
                            break;
                        }
                        else
                        {
                            for (int i = 0; i < response.Pdu.VbCount; i++)
                            {
                                Vb v = response.Pdu.VbList[i];
                                if (rootOid.IsRootOf(v.Oid))
                                {
                                    String typeName = SnmpConstants.GetTypeName(v.Value.Type);
                                    String log = _ipa.ToString() + " : " + v.Oid.ToString() + " : " + typeName + " : " + v.Value.ToString();

                                    // Rows that fail the filter still advance lastOid below, so
                                    // filtering never shortens the walk.
                                    if (_search.Length == 0 || (_search.Length > 0 && v.Value.ToString().ToLower().Contains(_search.ToLower())))
                                    {
                                        if (typeName == "OctetString" && v.Value.ToString().Length > 20)
                                        {
                                            try
                                            {
                                                String valueText = log.Substring(log.LastIndexOf(":") + 1).Replace(" ", "");
                                                byte[] bytes = new byte[valueText.Length / 2];
                                                for (int q = 0; q < bytes.Length; q++)
                                                {
                                                    bytes[q] = Convert.ToByte(valueText.Substring(q * 2, 2), 16);
                                                }
                                                valueText = Encoding.ASCII.GetString(bytes);
                                                _log += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + log.Substring(0, log.LastIndexOf(":") + 1) + valueText + "\n";
                                            }
                                            catch (Exception ex)
                                            {
                                                _log += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + log + "\n";
                                            }
                                        }
                                        else
                                        {
                                            _log += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + log + "\n";
                                        }
                                    }

                                    // endOfMibView ends the walk; any other in-tree varbind
                                    // becomes the start of the next GetNext.
                                    if (v.Value.Type == SnmpConstants.SMI_ENDOFMIBVIEW)
                                        lastOid = null;
                                    else
                                        lastOid = v.Oid;
                                }
                                else
                                {
                                    lastOid = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null response leaves lastOid unchanged, so the same request is sent
                        // again after the delay.
                        _log += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Error: No response from SNMP agent: " + _ipa.ToString() + "\n";
                    }
                    if (vSender.CancellationPending)
                    {
                        target.Close();
                        return;
                    }

                    vSender.ReportProgress(0, _log);
                    _log = "";
                    Thread.Sleep(_delay);
                }
                target.Close();
            }
            catch (Exception ex)
            {
                target?.Close();
                // Only the error text is reported, without a line break, and rows still in _log
                // are not sent.
                vSender.ReportProgress(0, "ERROR: " + _ipa.ToString() + " : " + ex.Message);
            }
        }
        /// <summary>
        /// Walks the OID subtree under _rootOid one request per loop pass, starting from the root
        /// itself. The varbinds in each response that lie under the root become rows, and the last
        /// of them sets the next start. The walk ends on an agent error, on endOfMibView, on a
        /// varbind outside the subtree, on cancel or on an exception, and rows go to the UI in one
        /// batch per request.
        /// </summary>
        void SNMPWalk(BackgroundWorker vSender)
        {
            UdpTarget target = null;
            try
            {
                _log = "";
                OctetString community = new OctetString(_community);
                AgentParameters param = new AgentParameters(community);
                Pdu pdu = null;

                if (_version == "V1")
                {
                    param.Version = SnmpVersion.Ver1;
                    // SNMPv1 has no GetBulk, so a v1 walk uses GetNext with one varbind per reply.
                    pdu = new Pdu(PduType.GetNext);
                }
                else
                {
                    param.Version = SnmpVersion.Ver2;
                    // GetBulk lets one v2 reply carry several successive varbinds, which the inner
                    // loop below handles in order.
                    pdu = new Pdu(PduType.GetBulk);
                }
                Oid rootOid = new Oid(_rootOid);
                // lastOid starts as a copy of the root, so the first request asks for whatever
                // follows the root OID.
                Oid lastOid = (Oid)rootOid.Clone();
                // Agent on UDP port 161; 2000 and 3 are the timeout and retry count passed to
                // UdpTarget.
                target = new UdpTarget(_ipa, 161, 2000, 3);
                while (lastOid != null)
                {
                    // A paused walk spins here in 50 ms sleeps until Pause is cleared or the scan
                    // is stopped.
                    while (_paused && !vSender.CancellationPending)
                    {
                        Thread.Sleep(50);
                    }
                    // An id of 0 stays 0; any other id goes up by one each pass, so successive
                    // requests carry different ids.
                    if (pdu.RequestId != 0)
                    {
                        pdu.RequestId += 1;
                    }
                    // The same Pdu is reused: its list is cleared and refilled with the single
                    // start OID on every pass.
                    pdu.VbList.Clear();
                    pdu.VbList.Add(lastOid);
                    SnmpPacket response;
                    // The cast follows the version set on param, so a v1 walk expects a v1 packet
                    // and any other a v2 packet.
                    if (_version == "V1") response = (SnmpV1Packet)target.Request(pdu, param);
                    else response = (SnmpV2Packet)target.Request(pdu, param);

                    // A null response leaves lastOid unchanged, so after the delay the same
                    // request goes out again. This repeats until a reply arrives or the scan is
                    // stopped.
                    if (response != null)
                    {
                        if (response.Pdu.ErrorStatus != 0)
                        {
                            // The error row carries ErrorStatus and ErrorIndex. The break leaves
                            // the request loop at once, so nothing more is sent and the target is
                            // closed below.
                            _log += (_lineCount++).ToString().PadLeft(4, '0') + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Error: PDU Error status!=0: " + _ipa.ToString() + " : " + response.Pdu.ErrorStatus + " : " + response.Pdu.ErrorIndex + "\n";
                            lastOid = null;
                            break;
                        }
                        else
                        {
                            for (int i = 0; i < response.Pdu.VbCount; i++)
                            {
                                Vb v = response.Pdu.VbList[i];
                                if (rootOid.IsRootOf(v.Oid))
                                {
                                    String typeName = SnmpConstants.GetTypeName(v.Value.Type);
                                    // Row text is "address : oid : type : value". The hex step
                                    // below relies on the value following the last colon.
                                    String log = _ipa.ToString() + " : " + v.Oid.ToString() + " : " + typeName + " : " + v.Value.ToString();

                                    // Both sides are lower-cased, so a search for "Switch" matches
                                    // the value "core switch 1". Rows that fail the filter still
                                    // advance lastOid below, so filtering never shortens the walk.
                                    if (_search.Length == 0 || (_search.Length > 0 && v.Value.ToString().ToLower().Contains(_search.ToLower())))
                                    {
                                        // Only OctetStrings longer than 20 characters are tried as
                                        // hex. The value "41 42 43 44 45 46 47 48" (23 characters)
                                        // loses its spaces to "4142434445464748", gives 8 bytes
                                        // and is logged as "ABCDEFGH". Text that is not hex makes
                                        // Convert.ToByte throw, and the catch logs the row
                                        // unchanged.
                                        if (typeName == "OctetString" && v.Value.ToString().Length > 20)
                                        {
                                            try
                                            {
                                                // If the value itself holds colons, only the text
                                                // after its last colon is decoded and the rest stays
                                                // in the prefix.
                                                String valueText = log.Substring(log.LastIndexOf(":") + 1).Replace(" ", "");
                                                // Two hex digits make one byte. An odd count drops
                                                // the last digit, so 17 digits give 8 bytes.
                                                byte[] bytes = new byte[valueText.Length / 2];
                                                for (int q = 0; q < bytes.Length; q++)
                                                {
                                                    bytes[q] = Convert.ToByte(valueText.Substring(q * 2, 2), 16);
                                                }
                                                // ASCII decoding turns any byte above 0x7F into '?'.
                                                valueText = Encoding.ASCII.GetString(bytes);

                                                // (_lineCount++) uses the old value, padded to four
                                                // digits: 7 gives "0007", while 12345 stays "12345"
                                                // because PadLeft never truncates.
                                                _log += (_lineCount++).ToString().PadLeft(4, '0') + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + log.Substring(0, log.LastIndexOf(":") + 1) + valueText + "\n";
                                            }
                                            catch (Exception ex)
                                            {
                                                _log += (_lineCount++).ToString().PadLeft(4, '0') + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + log + "\n";
                                            }
                                        }
                                        else
                                        {
                                            _log += (_lineCount++).ToString().PadLeft(4, '0') + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + log + "\n";
                                        }
                                    }

                                    // endOfMibView ends the walk. Any other in-tree varbind
                                    // becomes the next start, so with GetBulk the last varbind in
                                    // the reply decides where the next request begins.
                                    if (v.Value.Type == SnmpConstants.SMI_ENDOFMIBVIEW)
                                        lastOid = null;
                                    else
                                        lastOid = v.Oid;
                                }
                                else
                                {
                                    lastOid = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Row for a null response. It is numbered like a data row, so _lineCount
                        // counts it too.
                        _log += (_lineCount++).ToString().PadLeft(4, '0') + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Error: No response from SNMP agent: " + _ipa.ToString() + "\n";
                    }
                    // Any rows built in this pass are never reported.
                    if (vSender.CancellationPending)
                    {
                        target.Close();
                        return;
                    }

                    // Hands the rows built so far to the progress handler on the UI thread, and
                    // starts a new batch.
                    vSender.ReportProgress(0, _log);
                    _log = "";
                    // Pause and Stop are only noticed after this sleep and the current request, at
                    // the top of the next pass or at the cancel check.
                    Thread.Sleep(_delay);
                }
                // Reached after the loop ends normally, either because lastOid became null or
                // because an agent error broke out.
                target.Close();
            }
            catch (Exception ex)
            {
                // target is still null if the failure came before it was created, so the close is
                // null-conditional.
                target?.Close();
                // After an exception, the row is appended to _log and reported with the rows still
                // pending.
                _log += (_lineCount++).ToString().PadLeft(4, '0') + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " ERROR: " + _ipa.ToString() + " : " + ex.Message + "\n";
                // This last report is followed by RunWorkerCompleted, which writes the Finished
                // line.
                vSender.ReportProgress(0, _log);
            }
        }
        #endregion Methods

        #region Log Events

        /// <summary>
        /// Writes a timestamped line that names the calling method and scrolls to it, e.g. "... :
        /// SNMPTester.MainWindow.btnScan_Click : Not a valid delay". StackFrame(1) is the caller's
        /// frame. It writes tbLog directly, so it must run on the UI thread. An empty message
        /// writes nothing but is still counted in _rows.
        /// </summary>
        private void LogEvent(String Msg)
        {
            try
            {
                StackFrame stackFrame = new StackFrame(1);
                MethodBase methodBase = stackFrame.GetMethod();
                Type declaringType = methodBase.DeclaringType;
                String fullname = declaringType.FullName + "." + methodBase.Name;

                if (Msg.Length > 0)
                {
                    tbLog.Text += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + fullname + " : " + Msg + Environment.NewLine;
                    tbLog.ScrollToEnd();
                }
                _rows++;
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        #endregion Log Events

        #region INI File

        /// <summary>
        /// Reads "Key: value" lines from SNMPTester.ini in the current working directory, taking
        /// each value as whatever follows the first ": ". Unknown keys are skipped, a missing file
        /// changes nothing, and a key that appears twice ends with its last value.
        /// </summary>
        private void OpenSettings()
        {
            StreamReader sReader = null;
            try
            {
                if (File.Exists("SNMPTester.ini"))
                {
                    sReader = new StreamReader("SNMPTester.ini");
                    String Line;

                    do
                    {
                        Line = sReader.ReadLine();
                        if (Line != null)
                        {
                            if (Line.StartsWith("IP: "))
                            {
                                // A non-empty tbIP is kept, so the saved IP only fills an empty
                                // box.
                                if (tbIP.Text == "")
                                {
                                    tbIP.Text = Line.Substring(Line.IndexOf(": ") + 2);
                                }
                            }
                            else if (Line.StartsWith("SNMPVersion: "))
                            {
                                String val = Line.Substring(Line.IndexOf(": ") + 2);
                                // The combo box is set through SelectedValue with the saved
                                // caption text.
                                cbbVersion.SelectedValue = val;
                            }
                            else if (Line.StartsWith("OID: "))
                            {
                                tbRootOid.Text = Line.Substring(Line.IndexOf(": ") + 2);
                            }
                            else if (Line.StartsWith("Search: "))
                            {
                                tbSearch.Text = Line.Substring(Line.IndexOf(": ") + 2);
                            }
                            else if (Line.StartsWith("Delay: "))
                            {
                                tbDelay.Text = Line.Substring(Line.IndexOf(": ") + 2);
                            }
                            else if (Line.StartsWith("WindowHeight: "))
                            {
                                // double.Parse uses the current culture. A file written under a
                                // culture with a different decimal separator can throw here, and
                                // the lines after it are then not read. The catch closes the file.
                                this.Height = double.Parse(Line.Substring(Line.IndexOf(": ") + 2));
                            }
                            else if (Line.StartsWith("WindowWidth: "))
                            {
                                this.Width = double.Parse(Line.Substring(Line.IndexOf(": ") + 2));
                            }
                            else if (Line.StartsWith("WindowX: "))
                            {
                                // Position is set through Application.Current.MainWindow, which is
                                // this window when it is the application's main window.
                                System.Windows.Application.Current.MainWindow.Left = double.Parse(Line.Substring(Line.IndexOf(": ") + 2));
                            }
                            else if (Line.StartsWith("WindowY: "))
                            {
                                System.Windows.Application.Current.MainWindow.Top = double.Parse(Line.Substring(Line.IndexOf(": ") + 2));
                            }
                            else if (Line.StartsWith("WindowState: "))
                            {
                                String val = Line.Substring(Line.IndexOf(": ") + 2);
                                // Values other than the three state names match no case and leave
                                // the state as it is.
                                switch (val)
                                {
                                    case "Maximized": { System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Maximized; break; }
                                    case "Minimized": { System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized; break; }
                                    case "Normal": { System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal; break; }
                                }
                            }
                        }
                    } while (Line != null);
                    // Reached after ReadLine returns null at the end of the file.
                    sReader.Close();
                }
            }
            catch (Exception ex)
            {
                sReader?.Close();
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites SNMPTester.ini in the current working directory with one "Key: value" line
        /// per setting, in the format OpenSettings reads back. It is called when a scan starts,
        /// before and after an export, and on closing. Sizes come from ActualHeight and
        /// ActualWidth, so the saved size is the one on screen.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                StreamWriter sWriter = new StreamWriter("SNMPTester.ini", false);
                sWriter.WriteLine("IP: " + tbIP.Text);
                sWriter.WriteLine("SNMPVersion: " + cbbVersion.SelectionBoxItem.ToString());
                sWriter.WriteLine("OID: " + tbRootOid.Text);
                sWriter.WriteLine("Search: " + tbSearch.Text);
                sWriter.WriteLine("Delay: " + tbDelay.Text);
                // Doubles are written in the current culture's format, which matches the
                // culture-sensitive double.Parse in OpenSettings.
                sWriter.WriteLine("WindowHeight: " + this.ActualHeight);
                sWriter.WriteLine("WindowWidth: " + this.ActualWidth);
                sWriter.WriteLine("WindowX: " + System.Windows.Application.Current.MainWindow.Left.ToString());
                sWriter.WriteLine("WindowY: " + System.Windows.Application.Current.MainWindow.Top.ToString());
                // WindowState.ToString gives "Normal", "Minimized" or "Maximized", the names that
                // OpenSettings switches on.
                sWriter.WriteLine("WindowState: " + System.Windows.Application.Current.MainWindow.WindowState.ToString());
                sWriter.Close();
                LogEvent("Settings Saved");
            }
            catch (Exception ex)
            {
                LogEvent("ERROR: " + ex.Message);
            }
        }

        #endregion INI File

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Every close writes the ini, whether or not a scan ran.
            SaveSettings();
        }

        /// <summary>
        /// _paused mirrors the check box. The worker notices it at the top of its next pass, so a
        /// request already sent still completes and its rows appear. IsChecked is a nullable bool,
        /// and .Value on null throws into the catch.
        /// </summary>
        private void cbPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cbPause.IsChecked.Value)
                {
                    _paused = true;
                }
                else
                {
                    _paused = false;
                }
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        private void tbResetOID_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Resets the walk root to a fixed default OID when tbResetOID is clicked with the left
            // mouse button.
            tbRootOid.Text = "1.3.6.1.2.1.1.1";
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Help is an overlay border shown in place; it is hidden again by the close button or
            // by a click on its own background.
            brdHelp.Visibility = System.Windows.Visibility.Visible;
        }

        private void btnCloseHelp_Click(object sender, RoutedEventArgs e)
        {
            brdHelp.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Closes the overlay only when the click lands on the brdHelp border itself. A click on
        /// content inside it hits a child element and leaves it open. GetType must equal Border
        /// exactly, so types derived from Border do not count.
        /// </summary>
        private void brdHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var directlyOver = Mouse.DirectlyOver;
                if (directlyOver.GetType() == typeof(Border))
                {
                    if (((Border)directlyOver).Name == "brdHelp")
                    {
                        brdHelp.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error goes into the shared _log buffer rather than the log box, so it only
                // shows if a running walk reports that buffer next.
                _log += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " ERROR: " + _ipa?.ToString() + " : " + ex.Message + "\n";
            }
        }

        /// <summary>
        /// Opens a save dialog with a time-stamped file name, starting in the last export folder
        /// when one is set and on the Desktop otherwise. The file itself is written in Sfd_FileOk.
        /// </summary>
        private void btnSaveToFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.Filter = "TXT files (*.txt)|*.txt|All files (*.*)|*.*";
                sfd.DefaultExt = "txt";
                sfd.AddExtension = true;
                // The timestamp uses hyphens in place of colons because ':' cannot appear in
                // Windows file names.
                sfd.FileName = "SNMPTester Results - " + DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss");
                if (Properties.Settings.Default.LastExportFolder.Length > 0)
                {
                    sfd.InitialDirectory = Properties.Settings.Default.LastExportFolder;
                }
                else
                {
                    sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                SaveSettings();
                // FileOk fires only when a name is confirmed, so cancelling the dialog writes
                // nothing.
                sfd.FileOk += Sfd_FileOk;
                sfd.ShowDialog();
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the chosen folder, writes the whole log box to the file, replacing any file of
        /// that name, then opens it with its associated program.
        /// </summary>
        void Sfd_FileOk(object sender, CancelEventArgs e)
        {
            try
            {
                using (SaveFileDialog sfd = (SaveFileDialog)sender)
                {
                    // The folder is everything before the last backslash, so "C:\Out\r.txt" gives
                    // "C:\Out".
                    Properties.Settings.Default.LastExportFolder = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf("\\"));
                    SaveSettings();
                    using (StreamWriter sw = new StreamWriter(sfd.FileName, false))
                    {
                        sw.Write(tbLog.Text);
                    }
                    Process.Start(sfd.FileName);

                    // Logged after the file opens, so the export line is not part of the saved
                    // file.
                    LogEvent("Results Exported to " + sfd.FileName);
                }
            }
            catch (Exception ex)
            {
                LogEvent("Application Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Stamps EventType on the shared record, serializes it to JSON, encrypts it with Encrypt
        /// and sends it as the AppInfo query parameter of a GET on a new thread. The caller never
        /// waits and never sees the reply, and any failure here is swallowed.
        /// </summary>
        private void LogAppInfo(String EventType)
        {
            try
            {
                String url = "http://applog.example/DTAppLogService/Service1.svc/LogAppInfo";

                WebClient client = new WebClient();
                client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                client.Encoding = Encoding.UTF8;
                _dtAppInfo.EventType = EventType;
                var ser = new JavaScriptSerializer();
                // JavaScriptSerializer writes every public property, so properties left unset go
                // out as null.
                var data = ser.Serialize(_dtAppInfo);

                // If Encrypt fails it returns null, and the concatenation below then sends the
                // parameter empty.
                String EncryptedData = Encrypt(data);

                string req = url + "?AppInfo=" + EncryptedData;

                // A separate thread keeps the request off the UI thread, and the string it returns
                // is discarded.
                new System.Threading.Thread(() =>
                {
                    SendHTTPRequest(req);
                }).Start();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends a GET with keep-alive off through the system proxy and returns the response body.
        /// Any failure comes back as "ERROR: " plus the message instead of an exception.
        /// </summary>
        private String SendHTTPRequest(String URL)
        {

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL);
                req.KeepAlive = false;
                req.Method = "GET";
                req.Proxy = WebRequest.GetSystemWebProxy();  //Uses Default Proxy settings. http://msdn.microsoft.com/en-us/library/system.net.webrequest.getsystemwebproxy.aspx
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                StreamReader sRead = new StreamReader(resp.GetResponseStream());
                String responseData = sRead.ReadToEnd();

                return responseData;
            }
            catch (Exception ex)
            {
                return "ERROR: " + ex.Message;
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same salt, password and derivation order, so base64 text made
        /// by Encrypt turns back into the original string. Bad base64, a different key or broken
        /// padding makes it return null.
        /// </summary>
        private String Decrypt(String base64Input)
        {
            try
            {
                Byte[] cipherText = Convert.FromBase64String(base64Input);
                byte[] saltBytes = Encoding.UTF8.GetBytes("<ENCRYPTION_SALT>");

                // Make AESManaged object
                AesManaged cipher = new AesManaged();
                Rfc2898DeriveBytes passwordBytes = new Rfc2898DeriveBytes("<ENCRYPTION_PASSWORD>", saltBytes);
                // Same sizes as Encrypt, and the key and IV are then drawn in the same order,
                // which the round trip requires.
                cipher.BlockSize = cipher.LegalBlockSizes[0].MaxSize;
                cipher.KeySize = cipher.LegalKeySizes[0].MaxSize;
                cipher.Key = passwordBytes.GetBytes(cipher.KeySize / 8);
                cipher.IV = passwordBytes.GetBytes(cipher.BlockSize / 8);
                ICryptoTransform cTransform = cipher.CreateDecryptor();
                MemoryStream ms = new MemoryStream();

                //Make new cryptostream - associate it with this memory stream and our decryptor. 
                CryptoStream cs = new CryptoStream(ms, cTransform, CryptoStreamMode.Write);
                cs.Write(cipherText, 0, cipherText.Length);
                cs.Flush();
                cs.Close();

                byte[] plainBytes = ms.ToArray();
                string plainText = Encoding.UTF8.GetString(plainBytes, 0, plainBytes.Length);
                return plainText;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes with AES, using a key and IV both derived from a fixed password
        /// and salt by Rfc2898DeriveBytes, and returns the result as base64. Any error returns
        /// null.
        /// </summary>
        private String Encrypt(String input)
        {
            try
            {
                byte[] plainText = Encoding.UTF8.GetBytes(input);
                byte[] saltBytes = Encoding.UTF8.GetBytes("<ENCRYPTION_SALT>");

                // Make AESManaged object
                AesManaged cipher = new AesManaged();
                Rfc2898DeriveBytes passwordBytes = new Rfc2898DeriveBytes("<ENCRYPTION_PASSWORD>", saltBytes);
                // For AesManaged, the first legal block size tops out at 128 bits and the first
                // key size range at 256, so this gives a 32-byte key and a 16-byte IV.
                cipher.BlockSize = cipher.LegalBlockSizes[0].MaxSize;
                cipher.KeySize = cipher.LegalKeySizes[0].MaxSize;
                // Key and IV come from one derived byte stream: the first 32 bytes become the key
                // and the next 16 the IV. Decrypt must take them in this same order to get the
                // same values.
                cipher.Key = passwordBytes.GetBytes(cipher.KeySize / 8);
                cipher.IV = passwordBytes.GetBytes(cipher.BlockSize / 8);
                // AesManaged defaults to CBC with PKCS7 padding, so the output grows to the next
                // multiple of 16 bytes: 100 UTF-8 bytes give 112 cipher bytes and 152 base64
                // characters.
                ICryptoTransform cTransform = cipher.CreateEncryptor();
                MemoryStream ms = new MemoryStream();

                //Make new cryptostream - associate it with this memory stream and our encryptor
                CryptoStream cs = new CryptoStream(ms, cTransform, CryptoStreamMode.Write);
                cs.Write(plainText, 0, plainText.Length);
                cs.Flush();
                // Closing the CryptoStream writes the final padded block, and ms.ToArray still
                // works after the stream is closed.
                cs.Close();

                byte[] cipherBytes = ms.ToArray();

                //Convert to base64 so that our data is ready for storage/transport
                string cipherText = Convert.ToBase64String(cipherBytes);

                return cipherText;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Fills a Device from WMI on Dev.IPAddress by running five queries in turn. Each step
        /// reads the first row as Results[0], so an empty result throws, and the empty catch ends
        /// the method with later fields unset. ScanStatus becomes 1 only when every step succeeds.
        /// </summary>
        private void GetWMIInfo(Device Dev)
        {
            try
            {
                ConnectionOptions connOptions = new ConnectionOptions();
                connOptions.Timeout = TimeSpan.FromMilliseconds(_timeout);
                // The scope path is \\address\root\cimv2, and _timeout (1000 ms) bounds the
                // connection.
                ManagementScope mScope = new ManagementScope("\\\\" + Dev.IPAddress + "\\root\\cimv2", connOptions);

                // Get MAC Address
                ObjectQuery oQuery = new ObjectQuery("select macaddress from win32_networkadapter where netconnectionstatus=2");
                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(mScope, oQuery);
                ManagementObjectCollection oReturnCollection = oSearcher.Get();

                List<List<String>> Results = ProcessWMI(oReturnCollection);
                if (Dev.MACAddress == null || Dev.MACAddress.Length < 12)
                {
                    // A MAC that already has 12 or more characters is kept. Otherwise the first
                    // adapter's value loses its colons, so "00:1A:2B:3C:4D:5E" becomes
                    // "001A2B3C4D5E".
                    Dev.MACAddress = Results[0][0].Replace(":", "");
                }

                // Get Manufacturer, Model, Domain
                oQuery = new ObjectQuery("select domain, manufacturer, model from win32_computersystem");
                oSearcher = new ManagementObjectSearcher(mScope, oQuery);
                oSearcher.Options.Timeout = TimeSpan.FromMilliseconds(_timeout);
                oReturnCollection = oSearcher.Get();
                Results = ProcessWMI(oReturnCollection);
                // The indexes read the columns as domain, manufacturer and model, in the order
                // ProcessWMI listed the properties.
                Dev.Domain = Results[0][0];
                Dev.Manufacturer = Results[0][1];
                Dev.Model = Results[0][2];

                // Check if device is locked
                oQuery = new ObjectQuery("select caption from win32_process where caption='logonui.exe'");
                oSearcher = new ManagementObjectSearcher(mScope, oQuery);
                oSearcher.Options.Timeout = TimeSpan.FromMilliseconds(_timeout);
                oReturnCollection = oSearcher.Get();
                Results = ProcessWMI(oReturnCollection);
                // Exactly one matching process marks the device as locked, and only when FQDN
                // already holds text to add the suffix to.
                if (Results.Count == 1 && Dev.FQDN != null && Dev.FQDN.Length > 0)
                {
                    Dev.FQDN += " (Locked)";
                }

                // Get OS platform, service pack, last boot time
                oQuery = new ObjectQuery("select caption, csdversion, lastbootuptime from win32_operatingsystem");
                oSearcher = new ManagementObjectSearcher(mScope, oQuery);
                oSearcher.Options.Timeout = TimeSpan.FromMilliseconds(_timeout);
                oReturnCollection = oSearcher.Get();
                Results = ProcessWMI(oReturnCollection);

                // ProcessWMI maps a null service-pack field to "", so a machine without one gets
                // just the caption, and one with a service pack gets "caption : servicepack".
                if (Results[0][1] == "")
                {
                    Dev.DeviceType = Results[0][0];
                }
                else
                {
                    Dev.DeviceType = Results[0][0] + " : " + Results[0][1];
                }

                // lastbootuptime arrives as a DMTF date string, which the converter turns into a
                // DateTime.
                DateTime startTime = ManagementDateTimeConverter.ToDateTime(Results[0][2]);
                TimeSpan uptime = DateTime.Now.Subtract(startTime);
                // The parts are not zero-padded: 3 days, 4 h, 5 min and 6 s give "3:4:5:6".
                Dev.Uptime = uptime.Days.ToString() + ":" + uptime.Hours.ToString() + ":" + uptime.Minutes.ToString() + ":" + uptime.Seconds.ToString();

                // Get chassis type
                oQuery = new ObjectQuery("select chassistypes from win32_systemenclosure");
                oSearcher = new ManagementObjectSearcher(mScope, oQuery);

                oReturnCollection = oSearcher.Get();
                Results = ProcessWMI(oReturnCollection);

                // Array values arrive joined with ';', so a machine with several enclosure types
                // gives a string like "3;23". The first of them names the chassis.
                String chassisType = Results[0][0].Replace("{", "").Replace("}", "").Trim().Split(';')[0];
                // Codes outside 1 to 24 match no case and leave ChassisType as it was.
                switch (chassisType)
                {
                    case "1": { Dev.ChassisType = "Other"; break; }
                    case "2": { Dev.ChassisType = "Unknown"; break; }
                    case "3": { Dev.ChassisType = "Desktop"; break; }
                    case "4": { Dev.ChassisType = "Low Profile Desktop"; break; }
                    case "5": { Dev.ChassisType = "Pizza Box"; break; }
                    case "6": { Dev.ChassisType = "Mini Tower"; break; }
                    case "7": { Dev.ChassisType = "Tower"; break; }
                    case "8": { Dev.ChassisType = "Portable"; break; }
                    case "9": { Dev.ChassisType = "Laptop"; break; }
                    case "10": { Dev.ChassisType = "Notebook"; break; }
                    case "11": { Dev.ChassisType = "Hand Held"; break; }
                    case "12": { Dev.ChassisType = "Docking Station"; break; }
                    case "13": { Dev.ChassisType = "All in One"; break; }
                    case "14": { Dev.ChassisType = "Sub Notebook"; break; }
                    case "15": { Dev.ChassisType = "Space-Saving"; break; }
                    case "16": { Dev.ChassisType = "Lunch Box"; break; }
                    case "17": { Dev.ChassisType = "Main System Chassis"; break; }
                    case "18": { Dev.ChassisType = "Expansion Chassis"; break; }
                    case "19": { Dev.ChassisType = "SubChassis"; break; }
                    case "20": { Dev.ChassisType = "Bus Expansion Chassis"; break; }
                    case "21": { Dev.ChassisType = "Peripheral Chassis"; break; }
                    case "22": { Dev.ChassisType = "Storage Chassis"; break; }
                    case "23": { Dev.ChassisType = "Rack Mount Chassis"; break; }
                    case "24": { Dev.ChassisType = "Sealed-Case PC"; break; }
                }

                // Reached only when all five queries and their indexing succeeded.
                Dev.ScanStatus = 1;
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Turns each returned object into a list of its property values as strings, so results
        /// read as Results[row][column]. Null values become "", and arrays become their items
        /// joined with ';', e.g. {3, 23} gives "3;23". An exception ends the loop and returns the
        /// rows built so far, possibly none.
        /// </summary>
        private List<List<String>> ProcessWMI(ManagementObjectCollection vMOC)
        {
            List<List<String>> Results = new List<List<String>>();
            try
            {
                List<ManagementObject> moCollection = vMOC.Cast<ManagementObject>().ToList();

                for (int i = 0; i < moCollection.Count; i++)
                {
                    List<String> headings = new List<string>();
                    List<string> values = new List<string>();

                    List<PropertyData> pdCollection = moCollection[i].Properties.Cast<PropertyData>().ToList();
                    for (int q = 0; q < pdCollection.Count; q++)
                    {
                        PropertyData property = pdCollection[q];
                        // Property names are gathered only for the first object.
                        if (i == 0)
                        {
                            headings.Add(property.Name);
                        }
                        if (property.IsArray && property.Value != null)
                        {
                            String multiLine = "";
                            for (int k = 0; k < ((Array)property.Value).Length; k++)
                            {
                                multiLine += ((Array)property.Value).GetValue(k)?.ToString() + ";";
                            }
                            // Removes the separator left after the last item, so the joined text
                            // ends on a value.
                            if (multiLine.EndsWith(";"))
                            {
                                multiLine = multiLine.Substring(0, multiLine.Length - 1);
                            }
                            values.Add(multiLine);
                        }
                        else
                        {
                            // A null array value also lands here because of the null test above,
                            // and becomes "".
                            values.Add((property.Value ?? "").ToString());
                        }
                    }

                    Results.Add(values);

                }
            }
            catch (Exception ex)
            {
            }

            return Results;
        }
        /// <summary>
        /// Holds one machine's details. Most string setters raise PropertyChanged only when the
        /// value changes, so assigning the same value again does not notify bindings. In this
        /// window it is used only as the target that GetWMIInfo fills.
        /// </summary>
        private class Device : INotifyPropertyChanged
        {
            public Guid ID { get; set; }
            public String IPAddress { get; set; }
            public string IPAddressSortable { get; set; }

            int pingTTL;
            public int PingTTL
            {
                get { return pingTTL; }
                set
                {
                    if (pingTTL != value)
                    {
                        pingTTL = value;
                        NotifyPropertyChanged("PingTTL");
                    }
                }
            }

            string deviceType;
            public String DeviceType
            {
                get { return this.deviceType; }
                set
                {
                    if (this.deviceType != value)
                    {
                        this.deviceType = value;
                        NotifyPropertyChanged("DeviceType");
                    }
                }
            }

            public int ScanStatus { get; set; }

            String openPorts;
            public String OpenPorts
            {
                get { return this.openPorts; }
                set
                {
                    if (this.openPorts != value)
                    {
                        this.openPorts = value;
                        NotifyPropertyChanged("OpenPorts");
                    }
                }
            }

            String protocols;
            public String Protocols
            {
                get { return protocols; }
                set
                {
                    if (protocols != value)
                    {
                        protocols = value;
                        NotifyPropertyChanged("Protocols");
                    }
                }
            }

            String macAddress;
            public String MACAddress
            {
                get { return macAddress; }
                set
                {
                    if (macAddress != value)
                    {
                        macAddress = value;
                        NotifyPropertyChanged("MACAddress");
                    }
                }
            }

            String vendor;
            public String Vendor
            {
                get { return vendor; }
                set
                {
                    if (vendor != value)
                    {
                        vendor = value;
                        NotifyPropertyChanged("Vendor");
                    }
                }
            }

            String switchIPAndPort;
            public String SwitchIPAndPort
            {
                get { return switchIPAndPort; }
                set
                {
                    if (switchIPAndPort != value)
                    {
                        switchIPAndPort = value;
                        NotifyPropertyChanged("SwitchIPAndPort");
                    }
                }
            }

            String fqdn;
            public String FQDN
            {
                get { return fqdn; }
                set
                {
                    if (fqdn != value)
                    {
                        fqdn = value;
                        NotifyPropertyChanged("FQDN");
                    }
                }
            }

            String domain;
            public String Domain
            {
                get { return domain; }
                set
                {
                    if (domain != value)
                    {
                        domain = value;
                        NotifyPropertyChanged("Domain");
                    }
                }
            }

            String usernames;
            public String Usernames
            {
                get { return usernames; }
                set
                {
                    if (usernames != value)
                    {
                        usernames = value;
                        NotifyPropertyChanged("Usernames");
                    }
                }
            }

            String manufacturer;
            public String Manufacturer
            {
                get { return manufacturer; }
                set
                {
                    if (manufacturer != value)
                    {
                        manufacturer = value;
                        NotifyPropertyChanged("Manufacturer");
                    }
                }
            }

            String model;
            public String Model
            {
                get { return model; }
                set
                {
                    if (model != value)
                    {
                        model = value;
                        NotifyPropertyChanged("Model");
                    }
                }
            }

            String chassisType;
            public String ChassisType
            {
                get { return chassisType; }
                set
                {
                    if (chassisType != value)
                    {
                        chassisType = value;
                        NotifyPropertyChanged("ChassisType");
                    }
                }
            }

            String uptime;
            public String Uptime
            {
                get { return uptime; }
                set
                {
                    if (uptime != value)
                    {
                        uptime = value;
                        NotifyPropertyChanged("Uptime");
                    }
                }
            }

            public int RetryCount { get; set; }

            String snmpDescription;
            public String SNMPDescription
            {
                get { return snmpDescription; }
                set
                {
                    if (snmpDescription != value)
                    {
                        snmpDescription = value;
                        NotifyPropertyChanged("SNMPDescription");
                    }
                }
            }

            String snmpLocation;
            public String SNMPLocation
            {
                get { return snmpLocation; }
                set
                {
                    if (snmpLocation != value)
                    {
                        snmpLocation = value;
                        NotifyPropertyChanged("SNMPLocation");
                    }
                }
            }

            String operation;
            public String Operation
            {
                get { return operation; }
                set
                {
                    if (operation != value)
                    {
                        operation = value;
                        NotifyPropertyChanged("Operation");
                    }
                }
            }

            String status;
            public String Status
            {
                get { return status; }
                set
                {
                    if (status != value)
                    {
                        status = value;
                        NotifyPropertyChanged("Status");
                    }
                }
            }

            String pingResponse;
            public String PingResponse
            {
                get { return this.pingResponse; }
                set
                {
                    if (this.pingResponse != value)
                    {
                        this.pingResponse = value;
                        NotifyPropertyChanged("PingResponse");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// PropertyChanged is null while nothing has subscribed, so the check avoids invoking a
            /// missing handler.
            /// </summary>
            public void NotifyPropertyChanged(String propName)
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Property bag for the startup record, whose public properties become the JSON fields that
        /// LogAppInfo sends. Properties not set in Window_Loaded go out as null.
        /// </summary>
        private class DTAppInfo
        {
            public Guid ID { get; set; }
            public String AppName { get; set; }
            public String EventSource { get; set; }
            public String EventType { get; set; }
            public String EventDetails { get; set; }
            public String AppPath { get; set; }
            public String BuildVersion { get; set; }
            public String LocalIPAddress { get; set; }
            public String OpenPorts { get; set; }
            public String Protocols { get; set; }
            public String MACAddress { get; set; }
            public String Vendor { get; set; }
            public String SNMPDescription { get; set; }
            public String SNMPLocation { get; set; }
            public String DeviceName { get; set; }
            public String DeviceType { get; set; }
            public String Domain { get; set; }
            public String Usernames { get; set; }
            public String ADUsername { get; set; }
            public String FQDN { get; set; }
            public String Manufacturer { get; set; }
            public String Model { get; set; }
            public String ChassisType { get; set; }
            public String RemoteIPAddress { get; set; }
            public String GeoLocation { get; set; }
        }
    }
}
