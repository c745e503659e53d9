/*
 * Wraps a serial link to Dynamixel servos for a Unity scene, sending every transfer through a Core
 * object with protocol 2, and gates most reads and writes behind a license check. Awake builds the
 * license object and the first Core, and ConnectDynamixel then opens the port and applies the
 * stored baud rate. SetUp or SetUpAsync ping a range of IDs and store the responders, and
 * SetIDsForUse pings them again to map each ID to a model number. The name-based and MultiModels
 * overloads use that map with the injected ControlTables to find each field's address and size.
 * Every transfer ends in CommunicationResultHandler, which turns the port's last result into a
 * bool and a log line.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VeldaVio.DynamixelForUnity.x86;
namespace VeldaVio.DynamixelForUnity.x64
{
  /// <summary>
  /// Being a MonoBehaviour, Unity calls Awake when the component loads and OnDestroy when it is
  /// destroyed; those two hooks set up the license and Core and close the port.
  /// </summary>
  public class DynamixelForUnity : MonoBehaviour, IControlTableUser
  {
    public static string Version = "1.0.0"; 
      /// <summary>
      /// Awake reads UserEmail and SNCode from the Inspector, and each Verificate overload writes
      /// the checked values back into them.
      /// </summary>
      [Tooltip("Please Input your User Email For DynmaixelForUnity")]
      public string UserEmail;
      [Tooltip("Please Input your SN Code For DynmaixelForUnity")]
      public string SNCode;
      private string Tokenfile;
      /// <summary>
      /// Getting this before SetControlTables has run throws, so every name-based overload fails
      /// until a table is injected.
      /// </summary>
      public ControlTables ControlTables
      {
          get
          {
              if (_controlTable == null)
              {
                  throw new System.NullReferenceException("[DynamixelForUnity] ControlTable has not been injected. Please attach ControlTableInjectorFromResources to the same GameObject as DynamixelForUnity, or use the SetControlTables method to inject the ControlTable in your script.");
              }
              return _controlTable;
          }
          private set
          {
              _controlTable = value;
          }
      }

      public BaudRate BaudRate
      {
          get
          {
              return baudRate;
          }
      }

      /// <summary>
      /// Returns the stored array itself, so a caller that edits it changes which IDs the
      /// default-ID methods address.
      /// </summary>
      public byte[] IDsForUse
      {
          get
          {
              return idsForUse;
          }
      }

      /// <summary>
      /// Filled by SetIDsForUse, with -1 for IDs whose ping failed; callers may also add entries
      /// directly, as the name-based methods only look IDs up here.
      /// </summary>
      public Dictionary<byte,int> ModelNumbers
      {
          get
          {
              return modelNumbers;
          }
      }
    /// <summary>
    /// Set true only after the port opens in ConnectDynamixel and set false by DisconnectDynamixel
    /// or a failed reopen; CheckConnection gates every port call on it.
    /// </summary>
    public bool ConnectStatus
    { get; private set; }
    /// <summary>
    /// False before any license object exists, otherwise the Valid flag of the current one.
    /// </summary>
    public bool Verification
    {
        get
        {
            if (verif == null)
            {
                return false;
            }
            else
            {
                return verif.Valid;
            }
        }
    }



    /// <summary>
    /// Passed as the protocol argument on every Core call, so all transfers here use protocol 2.
    /// </summary>
    public const int PROTOCOL_VERSION = 2;
    /// <summary>
    /// An empty name makes ConnectDynamixel refuse to open a port.
    /// </summary>
    [SerializeField]
    string deviceName = "";
    /// <summary>
    /// The baud rate in use; ConnectDynamixel applies it, and SetBaudRate and scans at another rate
    /// overwrite it.
    /// </summary>
    [SerializeField]
    BaudRate baudRate = BaudRate.bps1000000;
    ControlTables _controlTable;

    [Header("Setting")]
    [Tooltip("Specify whether to display DynamixelForUntiy operation logs other than errors and warnings.")]
    public bool showMessage = false;

    /// <summary>
    /// Number of gated operations allowed without a valid license; CheckVerification decrements it
    /// on each unlicensed call.
    /// </summary>
    int NoVerificationUseCountDown = 10;
    private byte[] idsForUse;
    /// <summary>
    /// Null until SetIDsForUse runs, so the name-based overloads need SetUp or SetIDsForUse first.
    /// </summary>
    private Dictionary<byte,int> modelNumbers;
    private PelvatroVerif verif;
    private Core core;
    /// <summary>
    /// Handle returned by core.portHandler in ConnectDynamixel and passed to every later port and
    /// packet call.
    /// </summary>
    private int portNum;
    /// <summary>
    /// The constructor runs the license check at once with the Inspector values, and Verificate
    /// then builds the first Core, which every port method needs.
    /// </summary>
    void Awake()
        {
            verif = new PelvatroVerif(UserEmail, SNCode);
            Verificate(verif);
        }
        /// <summary>
        /// Adopts an already-checked license object without checking it again, copies its email and
        /// serial into the public fields, and replaces core with a new Core built on it.
        /// </summary>
        public bool Verificate(PelvatroVerif verif)
        {
            this.verif = verif;
            UserEmail = verif.Email;
            SNCode = verif.SNCode;
            core = new Core(verif);

            return this.verif.Valid;
        }
        /// <summary>
        /// Reuses the current license object or starts from a blank one, checks it again with the
        /// given values, and builds a fresh Core from the result.
        /// </summary>
        public bool Verificate(string userEmail, string userSN, bool forceRenew = false)
        {
            if (verif == null)
            {
                verif = new PelvatroVerif();
            }
            verif.Verify(userEmail, userSN, forceRenew);
            UserEmail = verif.Email;
            SNCode = verif.SNCode;
            core = new Core(verif);

            return verif.Valid;

        }
        /// <summary>
        /// Checks the license again with the values now in UserEmail and SNCode.
        /// </summary>
        public bool Verificate(bool forceRenew = false)
        {
            return Verificate(UserEmail, SNCode, forceRenew);
        }
        /// <summary>
        /// With a valid license it always returns true. Without one, each call uses up one
        /// operation: the counter starts at 10, so calls 1 to 10 bring it down to 9…0 and pass with
        /// a warning, and call 11 takes it to -1 and returns false, as does every later call.
        /// </summary>
        bool CheckVerification()
        {
            if (!Verification)
            {
                NoVerificationUseCountDown--;
                if (NoVerificationUseCountDown >= 0)
                {
                    Debug.LogWarning("<color=yellow>[DynamixelForUnity] You don't have correct license verification. Avaliable operation(s) left " + (NoVerificationUseCountDown).ToString() + "time(s)</color>");
                    return true;
                }
            }
            return Verification;
        }
        /// <summary>
        /// Logs an error whenever the port is not open, so each guarded method that bails out here
        /// leaves a log line.
        /// </summary>
        bool CheckConnection()
        {
            if (!ConnectStatus)
            {
                Debug.LogError("[DynamixelForUnity] Dynamixel is not connected.");
            }
            return ConnectStatus;
        }
        /// <summary>
        /// Reads the result of the last transfer on this port and reports failure in two stages: a
        /// communication error first, then a servo status error in the reply. Each error is turned
        /// into text by Core and read as an ANSI string from the returned pointer.
        /// </summary>
        internal bool CommunicationResultHandler( bool hideErrorMsg = false, bool showSuccessMsg = false)
        {
            if (!CheckConnection())
            {
                return false;
            }

            // The communication result is checked first because the packet error is only
            // meaningful once a reply has come back.
            var dxl_comm_result = core.getLastTxRxResult(portNum, PROTOCOL_VERSION);
            if (dxl_comm_result != 0)
            {
                if (!hideErrorMsg)
                {
                    Debug.LogError(Marshal.PtrToStringAnsi(core.getTxRxResult(PROTOCOL_VERSION, dxl_comm_result)));
                }
                return false;
            }

            var dxl_error = core.getLastRxPacketError(portNum, PROTOCOL_VERSION);
            if (dxl_error != 0)
            {
                if (!hideErrorMsg)
                {
                    Debug.LogError(Marshal.PtrToStringAnsi(core.getRxPacketError(PROTOCOL_VERSION, dxl_error)));
                }
                return false;
            }
            // The success text is logged only when both the component-wide showMessage and the
            // caller's showSuccessMsg are set.
            if (showMessage && showSuccessMsg)
            {
                Debug.Log(Marshal.PtrToStringAnsi(core.getTxRxResult(PROTOCOL_VERSION, dxl_comm_result)));
            }
            return true;
        }


        /// <summary>
        /// Pings each candidate ID in turn at the given baud rate and returns the IDs that replied,
        /// in ping order. It returns null only when not connected and an empty array when nothing
        /// replied. A null list means every ID from 0 to 251.
        /// </summary>
        public byte[] ScanInBaudRate(BaudRate baudRate, byte[] idsForScan = null)
        {
            if (!CheckConnection())
            {
                return null;
            }

            // Switching the rate also overwrites the stored baud rate, so the component stays at
            // the scanned rate after the call.
            if (this.baudRate != baudRate)
            {
                SetBaudRate(baudRate);
            }

            if (showMessage)
            {
                Debug.Log("[DynamixelForUnity] Pinging");
            }
            List<byte> foundIds = new List<byte>();

            if (idsForScan == null)
            {
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Scanning all ids ...");
                }
                // The loop runs i from 0 to 251, so at most 252 pings are sent for a full scan.
                int MAX = 252;
                for (byte i = 0; i < MAX; ++i)
                {
                    if (Ping(i))
                    {
                        if (showMessage)
                        {
                            Debug.Log("[DynamixelForUnity] [ID " + i.ToString() + "] : Responded");
                        }
                        foundIds.Add(i);
                    }
                }
            }
            else
            {
                foreach (byte i in idsForScan)
                {
                    if (Ping(i))
                    {
                        if (showMessage)
                        {
                            Debug.Log("[DynamixelForUnity] [ID " + i.ToString() + "] : Responded");
                        }
                        foundIds.Add(i);
                    }
                    else
                    {
                        if (showMessage)
                        {
                            Debug.Log("[DynamixelForUnity] [ID " + i.ToString() + "] : Not Responded");
                        }
                    }
                }
            }

            return foundIds.ToArray();
        }

        /// <summary>
        /// Builds a consecutive ID list and hands it to the list overload. Bounds given in either
        /// order are swapped first: min 5 and max 1 become 1…5, which is 5 IDs. The length is
        /// worked out in int, so 0…255 gives 256 entries without byte overflow.
        /// </summary>
        public byte[] ScanInBaudRate(BaudRate baudRate,byte minIDsForScan, byte maxIDsForScan)
        {
            if (minIDsForScan > maxIDsForScan)
            {
                var tmp = maxIDsForScan;
                maxIDsForScan = minIDsForScan;
                minIDsForScan = tmp;
            }
            byte[] seqIDs = new byte[maxIDsForScan - minIDsForScan + 1];
            for (int i = 0; i < seqIDs.Length; i++)
            {
                seqIDs[i] = (byte)(minIDsForScan + i);
            }

            return ScanInBaudRate(baudRate, seqIDs);
        }

        /// <summary>
        /// Same scan as ScanInBaudRate, but only the baud-rate change is awaited on the thread
        /// pool. The pings themselves run synchronously, so when the rate already matches, the
        /// whole scan runs on the caller's thread before the task completes.
        /// </summary>
        public async Task<byte[]> ScanInBaudRateAsync(BaudRate baudRate,byte[] idsForScan = null,CancellationToken cancellationToken = default)
        {
            if (!CheckConnection())
            {
                return null;
            }
            
            // With ConfigureAwait(false), the pings after this await are not sent back to Unity's
            // captured context and may run on a pool thread.
            if (this.baudRate != baudRate)
            {
                await Task.Run(() =>
                {
                    return SetBaudRate(baudRate);

                }, cancellationToken).ConfigureAwait(false);
            }

            if (showMessage)
            {
                Debug.Log("[DynamixelForUnity] Start Ping");
            }
            List<byte> foundIds = new List<byte>();

            if (idsForScan == null)
            {
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Scanning all id ...");
                }
                int MAX = 252;
                for (byte i = 0; i < MAX; ++i)
                {
                    // Cancellation is checked before every ping and surfaces as an
                    // OperationCanceledException, which throws away any IDs found so far.
                    cancellationToken.ThrowIfCancellationRequested();
                    if (Ping(i))
                    {
                        if (showMessage)
                        {
                            Debug.Log("[DynamixelForUnity] [ID " + i.ToString() + "] : Responded!");
                        }
                        foundIds.Add(i);
                    }

                }
            }
            else
            {
                foreach (byte i in idsForScan)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (Ping(i))
                    {
                        if (showMessage)
                        {
                            Debug.Log("[DynamixelForUnity] [ID " + i.ToString() + "] : Responded");
                        }
                        foundIds.Add(i);
                    }
                    else
                    {
                        if (showMessage)
                        {
                            Debug.Log("[DynamixelForUnity] [ID " + i.ToString() + "] : Not Responded");
                        }
                    }
                }
            }

            return foundIds.ToArray();
        }

        /// <summary>
        /// Range form of the async scan: the bounds are swapped and expanded exactly as in the
        /// synchronous range overload, and one cancellation check runs before the scan starts.
        /// </summary>
        public async Task<byte[]> ScanInBaudRateAsync(BaudRate baudRate,byte minIDsForScan, byte maxIDsForScan,CancellationToken cancellationToken = default)
        {
            if (minIDsForScan > maxIDsForScan)
            {
                var tmp = maxIDsForScan;
                maxIDsForScan = minIDsForScan;
                minIDsForScan = tmp;
            }
            byte[] seqIDs = new byte[maxIDsForScan - minIDsForScan + 1];
            for (int i = 0; i < seqIDs.Length; i++)
            {
                seqIDs[i] = (byte)(minIDsForScan + i);
            }
            cancellationToken.ThrowIfCancellationRequested();
            return await ScanInBaudRateAsync(baudRate,seqIDs,cancellationToken);
        }


        /// <summary>
        /// Errors are hidden by default, so IDs that do not reply during a scan log nothing.
        /// </summary>
        public bool Ping(byte id, bool hideErrorMsg = true)
        {
            if (!CheckConnection())
            {
                return false;
            }

            core.ping(portNum, PROTOCOL_VERSION, id);
            return CommunicationResultHandler(hideErrorMsg);
        }

        /// <summary>
        /// Returns -1 when not connected or when the transfer or the servo reports an error;
        /// otherwise the 16-bit model number widened to int.
        /// </summary>
        public int PingGetModelNumber(byte id)
        {
            if (!CheckConnection())
            {
                return -1;
            }

            ushort data_model_number = core.pingGetModelNum(portNum, PROTOCOL_VERSION, id);
            if (!CommunicationResultHandler())
            {
                return -1;
            }

            return data_model_number;
        }

        /// <summary>
        /// Falls back to the stored IDs when none are given, and returns null with an error if
        /// those are unset.
        /// </summary>
        public int[] GetAllModelNumber(byte[] ids=null)
        {
            if(ids == null)
            {
                if(idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return null;
                }
                else
                {
                    ids = idsForUse;
                }
            }
            // Pings one at a time, so entry i belongs to ids[i], and an ID that fails gives -1 at
            // that position.
            return ids.Select(id => PingGetModelNumber(id)).ToArray();
        }

        public void SetControlTables(ControlTables controlTables)
        {
            this.ControlTables = controlTables;
        }

        /// <summary>
        /// Closes the port when the component is destroyed, but only if it is still open.
        /// </summary>
        public void OnDestroy()
        {
            if (ConnectStatus)
            {
                DisconnectDynamixel();
            }
        }

        /// <summary>
        /// Opens the configured port. The port handler and packet handler are created before
        /// opening, and the stored baud rate is applied afterwards.
        /// </summary>
        public bool ConnectDynamixel()
        {
            if (deviceName == "")
            {
                Debug.LogError("[DynamixelForUnity] No COM port Information");
                return false;
            }
            // A new port handle is taken on each connect, replacing any earlier portNum.
            portNum = core.portHandler(deviceName);
            core.packetHandler();

            if (core.openPort(portNum))
            {
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Succeeded to open the " + deviceName + " port!");
                }
            }
            else
            {
                Debug.LogError("[DynamixelForUnity] Failed to open the " + deviceName + " port!");
                return false;
            }

            // ConnectStatus must be true before SetBaudRate runs, because SetBaudRate refuses to
            // act on an unconnected port. If the baud change then fails, this returns false while
            // ConnectStatus stays true and the port stays open.
            ConnectStatus = true;

            if (!SetBaudRate(baudRate))
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// This overload and the two below only store the given device name or baud rate, then run
        /// the parameterless connect.
        /// </summary>
        public bool ConnectDynamixel(string deviceName)
        {
            this.deviceName = deviceName;
            return ConnectDynamixel();
        }

        public bool ConnectDynamixel(BaudRate baudRate)
        {
            this.baudRate = baudRate;
            return ConnectDynamixel();
        }

        public bool ConnectDynamixel(string deviceName, BaudRate baudRate)
        {
            this.deviceName = deviceName;
            this.baudRate = baudRate;
            return ConnectDynamixel();
        }


        /// <summary>
        /// Scans at the stored baud rate first. If nothing answers and the fallback is allowed, it
        /// tries every other BaudRate value in enum order and stops at the first that returns IDs.
        /// The result, empty or not, becomes the ID set through SetIDsForUse.
        /// </summary>
        public async Task<byte[]> SetUpAsync(byte[] idsForScan = null, bool scanAllBaudRateIfNotFound = true, CancellationToken cancellationToken = default)
        {
            byte[] foundIds = await ScanInBaudRateAsync(baudRate, idsForScan, cancellationToken).ConfigureAwait(false);
            if (foundIds == null)
            {
                Debug.LogError("[DynamixelForUnity] Cannot detect any servomotor.");
                return null;
            }

            // Both operands are bool, so the non-short-circuit & still gives a logical AND.
            if (foundIds.Length == 0 & scanAllBaudRateIfNotFound)
            {
                Debug.LogWarning("[DynamixelForUnity] Cannot found any Servos in baud rate " + baudRate.ToString() + ". Starting to scan in other baud rate.");
                BaudRate _old_baudRate_setup = baudRate;
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Start scan in other baud rate...");
                }

                // Each fallback scan changes the stored baud rate, so the component ends at the
                // rate where servos were found, or at the last rate tried if none were.
                foreach (string bRate in Enum.GetNames(typeof(BaudRate)))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var tmp_bps = (BaudRate)Enum.Parse(typeof(BaudRate), bRate);
                    if (_old_baudRate_setup != tmp_bps)
                    {
                        foundIds = await ScanInBaudRateAsync(tmp_bps, idsForScan, cancellationToken).ConfigureAwait(false);
                        if (foundIds.Length != 0)
                        {
                            if (showMessage)
                            {
                                Debug.Log("[DynamixelForUnity] Found servomotors in" + tmp_bps.ToString() + " baud rate! Stopping the scan. (We suggest you to switch BaudRate setting for faster scanning)");
                            }
                            break;
                        }
                    }
                }
            }

            if (showMessage)
            {
                Debug.Log("[DynamixelForUnity] Scannig for servomotors is Done.");
            }

            // This pings every found ID once more to fill the model-number map, so setup costs two
            // pings per servo.
            SetIDsForUse(foundIds);

            return foundIds;
        }

        /// <summary>
        /// Synchronous version of SetUpAsync, with the same fallback order and the same final
        /// baud-rate state.
        /// </summary>
        public byte[] SetUp(byte[] idsForScan = null, bool scanAllBaudRateIfNotFound = true)
        {
            byte[] foundIds = ScanInBaudRate(baudRate, idsForScan);
            if (foundIds == null)
            {
                Debug.LogError("[DynamixelForUnity] Cannot detect any servomotor.");
                return null;
            }

            if (foundIds.Length == 0 & scanAllBaudRateIfNotFound)
            {
                Debug.LogWarning("[DynamixelForUnity] Cannot find any Servos in baudrate " + baudRate.ToString() + ", starting scan in other baudrates.");
                BaudRate _old_baudRate_setup = baudRate;
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Starting scan in other baudrates...");
                }

                // Enum.GetNames lists the BaudRate values in enum order, which decides which rate
                // is tried first.
                foreach (string bRate in Enum.GetNames(typeof(BaudRate)))
                {
                    var bps = (BaudRate)Enum.Parse(typeof(BaudRate), bRate);
                    if (_old_baudRate_setup != bps)
                    {
                        foundIds = ScanInBaudRate(bps, idsForScan);
                        if (foundIds.Length != 0)
                        {
                            if (showMessage)
                            {
                                Debug.Log("[DynamixelForUnity] Found servomotors in" + bps.ToString() + " baudrate! Scanning is stopped. (We suggest you to switch BaudRate setting for faster scanning)");
                            }
                            break;
                        }
                    }
                }
            }

            if (showMessage)
            {
                Debug.Log("[DynamixelForUnity] Servomotor Scan is completed.");
            }

            SetIDsForUse(foundIds);

            return foundIds;
        }


        /// <summary>
        /// Replaces the ID set and rebuilds modelNumbers by pinging each ID. It needs a non-null
        /// array, because with null GetAllModelNumber returns null and Zip throws
        /// ArgumentNullException.
        /// </summary>
        public void SetIDsForUse(byte[] idsForUse)
        {
            this.idsForUse = idsForUse;
            int[] foundModelNumber = GetAllModelNumber();
            // Zip pairs ids with model numbers by position, and ToDictionary throws if the array
            // holds the same ID twice.
            modelNumbers = idsForUse.Zip(foundModelNumber, (id, num) => (id, num)).ToDictionary(p => p.id, p => p.num);
        }


        /// <summary>
        /// Clears, closes and reopens the same port handle, then by default applies the stored baud
        /// rate again.
        /// </summary>
        public void CloseAndReopenPort(bool withSetBaudRate = true)
        {
            if (!CheckConnection())
            {
                return;
            }

            if (showMessage)
            {
                Debug.Log("[DynamixelForUnity] Closing and Reopening Port...");
            }
            core.clearPort(portNum);
            core.closePort(portNum);

            if (core.openPort(portNum))
            {
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Succeeded to open " + deviceName + " port");
                }
            }
            else
            {
                Debug.LogError("[DynamixelForUnity] Failed to open " + deviceName + " port");
                // A failed reopen marks the component disconnected, so later calls fail at
                // CheckConnection until ConnectDynamixel succeeds.
                ConnectStatus = false;
                return;
            }
            if (withSetBaudRate)
            {
                SetBaudRate(baudRate);
            }
        }

        /// <summary>
        /// ConnectStatus is cleared before the port is cleared and closed, and a second call only
        /// logs.
        /// </summary>
        public void DisconnectDynamixel()
        {
            if (ConnectStatus)
            {
                ConnectStatus = false;

                core.clearPort(portNum);
                core.closePort(portNum);
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Disconnected");
                }
            }
            else
            {
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Already disconnected");
                }
            }
        }


        /// <summary>
        /// Sends a reboot to each ID separately. A failing ID is logged but does not stop the loop,
        /// and the summary message is logged whatever the results were.
        /// </summary>
        public void RebootDynamixel(byte[] ids = null)
        {
            if (!CheckConnection())
            {
                return;
            }

            if (ids == null)
            {
                if (idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return;
                }
                else
                {
                    ids = this.idsForUse;
                }
            }

            foreach (byte i in ids)
            {
                core.reboot(portNum, PROTOCOL_VERSION, i);
                CommunicationResultHandler();
            }
            if (showMessage)
            {
                Debug.Log("[DynamixelForUnity] Servomotors had Reset");
            }
        }


        /// <summary>
        /// Sends a factory reset to each ID with the mode's numeric value as a byte. As in
        /// RebootDynamixel, failures are logged per ID and the loop always completes.
        /// </summary>
        public void FactoryResetDynamixel(DynamixelFactoryResetMode mode, byte[] ids = null)
        {
            if (!CheckConnection())
            {
                return;
            }
            if (ids == null)
            {
                if (idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return;
                }
                else
                {
                    ids = this.idsForUse;
                }
            }
            foreach (byte i in ids)
            {
                core.factoryReset(portNum, PROTOCOL_VERSION, i, (byte)mode);
                CommunicationResultHandler();
            }
            if (showMessage)
            {
                Debug.Log("[DynamixelAPI] Servomotors had been Factory Reset!");
            }
        }

        /// <summary>
        /// Needs an open port, and returns false with an error if Core cannot apply the rate.
        /// </summary>
        public bool SetBaudRate(BaudRate baudRate)
        {
            if (!CheckConnection())
            {
                return false;
            }
            // The stored rate is overwritten before the attempt, so it keeps the new value even if
            // the change fails.
            this.baudRate = baudRate;
            if (core.setBaudRate(portNum, (int)this.baudRate))
            {
                if (showMessage)
                {
                    Debug.Log("[DynamixelForUnity] Succeeded to change the baudrate " + this.baudRate.ToString() + "!");
                }
            }
            else
            {
                Debug.LogError("[DynamixelForUnity] Failed to change the baudrate!");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Writes one control-table field of LEN bytes on one servo. It checks the license before
        /// the connection, so a call on a closed port still uses up an unlicensed operation. A LEN
        /// other than 1, 2 or 4 sends nothing, and the result is then whatever
        /// CommunicationResultHandler reads from the port.
        /// </summary>
        public bool SetData(ushort ADDR, ushort LEN, uint data, byte id)
        {
            if (!CheckVerification())
            {
                return false;
            }

            if (!CheckConnection())
            {
                return false;

            }

            if (LEN == 4)
            {
                core.write4ByteTxRx(portNum, PROTOCOL_VERSION, id, ADDR, data);
            }
            else if (LEN == 2)
            {
                // Values that are too large are capped, not wrapped: for LEN 2, data 70000 is
                // written as 65535.
                data = (data < ushort.MaxValue) ? data : ushort.MaxValue;
                core.write2ByteTxRx(portNum, PROTOCOL_VERSION, id, ADDR, (ushort)data);
            }
            else if (LEN == 1)
            {
                data = (data < byte.MaxValue) ? data : byte.MaxValue;
                core.write1ByteTxRx(portNum, PROTOCOL_VERSION, id, ADDR, (byte)data);
            }

            return CommunicationResultHandler();
 
        }
        /// <summary>
        /// Refuses fields marked read-only in the control table before any transfer.
        /// </summary>
        public bool SetData(ControlTableAddressInfo addressInfo, uint data, byte id)
        {
            if (!addressInfo.readWrite)
            {
                Debug.LogError(string.Format("[DynamixelForUnity] Control table data field: {0} is Readonly!", addressInfo));
                return false;
            }
            return SetData(addressInfo.address, addressInfo.size, data, id);
        }

        /// <summary>
        /// Resolves the field by name through the ID's model number, logging which lookup failed:
        /// no model number for the ID, no table for the model, or no such field.
        /// </summary>
        public bool SetData(string dataName, uint data, byte id)
        {
            if (!modelNumbers.ContainsKey(id))
            {
                Debug.LogError("[DynamixelForUnity] This method requires that the ID be associated with a model number in the ModelNumber dictionary. Run SetIDsForUse() or add it directly to the ModelNumber dictionary.");
                return false;
            }
            if (!ControlTables.Contains(modelNumbers[id]))
            {
                Debug.LogError(string.Format("[DynamixelForUnity] This method requires a control table of model number: {0} in the ControlTables. Make sure the ControlTable data file for the given model is loaded or add it directly to the ControlTable.", modelNumbers[id]));
                return false;
            }
            if (!ControlTables.Contains(modelNumbers[id], dataName))
            {
                Debug.LogError(string.Format("[DynamixelForUnity] This method requires a data field: {0} in the control table of model number:{1}. Make sure the ControlTable data file for the given model is loaded or add it directly to the ControlTable.", dataName, modelNumbers[id]));
                return false;
            }

            // Goes through the address-info overload, so read-only fields are still refused.
            return SetData(ControlTables[modelNumbers[id], dataName], data, id);
        }

        /// <summary>
        /// Encodes a signed value into the two's-complement bits of a LEN-byte field, through
        /// ToUnsigned, before the normal write.
        /// </summary>
        public bool SetSignedData(ushort ADDR, ushort LEN, int data, byte id)
        {
            uint data_u = ToUnsigned(data, LEN);

            return SetData(ADDR, LEN, data_u, id);
        }

        public bool SetSignedData(ControlTableAddressInfo addressInfo, int data, byte id)
        {
            if (!addressInfo.readWrite)
            {
                Debug.LogError(string.Format("[DynamixelForUnity] Control table data field: {0} is Readonly!", addressInfo));
                return false;
            }
            return SetSignedData(addressInfo.address, addressInfo.size, data, id);
        }

        /// <summary>
        /// Does none of the lookup checks of SetData(string...), so an ID missing from modelNumbers
        /// throws KeyNotFoundException from the dictionary.
        /// </summary>
        public bool SetSignedData(string dataName, int data, byte id)
        {
            return SetSignedData(ControlTables[modelNumbers[id], dataName], data, id);
        }

        /// <summary>
        /// Reads one field of LEN bytes. It returns 0 on a license, connection or transfer failure,
        /// which callers cannot tell apart from a real 0, and it also returns 0 for a LEN other
        /// than 1, 2 or 4.
        /// </summary>
        public uint GetData(ushort ADDR, ushort LEN, byte id)
        {
            if (!CheckVerification()) { return 0; }

            if (!CheckConnection())
            {
                return 0;
            }

            uint data = 0;
            if (LEN == 4)
            {
                data = core.read4ByteTxRx(portNum, PROTOCOL_VERSION, id, ADDR);
            }
            else if (LEN == 2)
            {
                data = core.read2ByteTxRx(portNum, PROTOCOL_VERSION, id, ADDR);
            }
            else if (LEN == 1)
            {
                data = core.read1ByteTxRx(portNum, PROTOCOL_VERSION, id, ADDR);
            }

            // The read value is thrown away if the transfer or the servo reported an error.
            if (!CommunicationResultHandler())
            {
                return 0;
            }

            return data;
        }
        public uint GetData(ControlTableAddressInfo addressInfo, byte id)
        {
            return GetData(addressInfo.address, addressInfo.size, id);
        }

        /// <summary>
        /// Like the other unchecked name overloads, this throws KeyNotFoundException for an ID
        /// missing from modelNumbers.
        /// </summary>
        public uint GetData(string dataName, byte id)
        {
            return GetData(ControlTables[modelNumbers[id], dataName], id);
        }

        /// <summary>
        /// A failed read gives 0 from GetData, which stays 0 after ToSigned.
        /// </summary>
        public int GetSignedData(ushort ADDR, ushort LEN, byte id)
        {
            uint data_u = GetData(ADDR, LEN, id);
            return ToSigned(data_u, LEN);
        }

        public int GetSignedData(ControlTableAddressInfo addressInfo, byte id)
        {
            return GetSignedData(addressInfo.address, addressInfo.size, id);
        }

        public int GetSignedData(string dataName, byte id)
        {
            return GetSignedData(ControlTables[modelNumbers[id], dataName], id);
        }

        /// <summary>
        /// Writes one value per ID to the same field in one sync-write packet. data[i] goes to
        /// ids[i], and values are capped to the field size: for LEN 2, 70000 becomes 65535. If any
        /// ID cannot be added, the parameters are cleared and nothing is sent.
        /// </summary>
        public bool SyncSetDataGroup(ushort ADDR, ushort LEN, uint[] data, byte[] ids = null)
        {
            if (!CheckVerification()) { return false; }

            if (!CheckConnection()) { return false; }

            if (ids == null)
            {
                if (idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return false;
                }
                else
                {
                    ids = this.idsForUse;
                }
            }

            if (ids.Length == 0)
            {
                Debug.LogWarning("[DynamixelForUnity] IDs is zero length.");
                return false;
            }

            if (data.Length != ids.Length)
            {
                Debug.LogError("[DynamixelForUnity] data length is not equal to Dynamixel Motor amount!");
                return false;
            }
            // Each call creates its own sync-write group for this address and length, and clears
            // its parameters before returning on every path that sends or aborts.
            int group_num = core.groupSyncWrite(portNum, PROTOCOL_VERSION, ADDR, LEN);
            int idx = 0;
            foreach (byte _id in ids)
            {
                uint clamped_data = 0;
                // For a LEN other than 1, 2 or 4 the value stays 0 and is still added with that
                // length.
                if (LEN == 4)
                {
                    clamped_data = data[idx];
                }
                else if (LEN == 2)
                {
                    clamped_data = (uint)Mathf.Clamp(data[idx], ushort.MinValue, ushort.MaxValue);
                }
                else if (LEN == 1)
                {
                    clamped_data = (uint)Mathf.Clamp(data[idx], byte.MinValue, byte.MaxValue);
                }

                if (!core.groupSyncWriteAddParam(group_num, _id, clamped_data, LEN))
                {
                    Debug.LogError("[DynamixelForUnity] [ID: " + _id + "] groupSyncWrite addparam failed");
                    core.groupSyncWriteClearParam(group_num);
                    return false;
                }
                idx++;
            }
            // The parameters are cleared after the result is read, so a failed send still leaves
            // the group empty.
            core.groupSyncWriteTxPacket(group_num);

            var result = CommunicationResultHandler();

            core.groupSyncWriteClearParam(group_num);
            return result;
        }

        public bool SyncSetDataGroup(ControlTableAddressInfo addressInfo, uint[] data, byte[] ids = null)
        {
            if (!addressInfo.readWrite)
            {
                Debug.LogError(string.Format("[DynamixelForUnity] Control table data field: {0} is Readonly!", addressInfo));
                return false;
            }
            return SyncSetDataGroup(addressInfo.address, addressInfo.size, data, ids);
        }
        /// <summary>
        /// Writes a named field across servos of different models. IDs are grouped by the address
        /// and size that field has in each model's table, and one sync write is sent per distinct
        /// group. For example, ids 1 and 2 with the field at address 10 and id 3 with it at address
        /// 20 give two writes. IDs whose model lacks the field are skipped without a message, and
        /// when none have it the method returns true without sending.
        /// </summary>
        public bool SyncSetDataGroupMultiModels(string dataName, uint[] data, byte[] ids = null)
        {
            if (ids == null)
            {
                if (idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return false;
                }
                ids = idsForUse;
            }

            if (ids.Length == 0)
            {
                Debug.LogWarning("[DynamixelForUnity] IDs is zero length.");
                return false;
            }

            if (data.Length != ids.Length)
            {
                Debug.LogError("[DynamixelForUnity] data length is not equal to Dynamixel Motor amount!");
                return false;
            }
            // ToDictionary throws on a repeated ID, and the modelNumbers lookup throws for an ID
            // that has no model number.
            var idToModelDictionary = ids.ToDictionary(id => id,id=>modelNumbers[id]);
            // Grouping uses ControlTableAddressInfo as a dictionary key, so models whose entries
            // compare equal share one packet, and each group's ids and data lists stay in input
            // order.
            var uniqueAddressInfoData = new Dictionary<ControlTableAddressInfo, (List<byte> ids,List<uint> data)>();
            for (int i = 0; i < ids.Length; i++)
            {
                int modelNumber = idToModelDictionary[ids[i]];
                if (ControlTables.Contains(modelNumber, dataName))
                {
                    ControlTableAddressInfo addressInfo = ControlTables[modelNumber, dataName];
                    if (!uniqueAddressInfoData.ContainsKey(addressInfo))
                    {
                        uniqueAddressInfoData[addressInfo] = (new List<byte>(), new List<uint>());
                    }
                    uniqueAddressInfoData[addressInfo].ids.Add(ids[i]);
                    uniqueAddressInfoData[addressInfo].data.Add(data[i]);
                }
            }
            bool res = true;

            // &= keeps sending the remaining groups after a failure and returns true only if every
            // group succeeded.
            foreach (var group in uniqueAddressInfoData)
            {
                res &= SyncSetDataGroup(group.Key, group.Value.data.ToArray(), group.Value.ids.ToArray());
            }
            if (showMessage)
            {
                Debug.Log(string.Format("Unique AddressInfos count: {0}. Ran SyncSetDataGroup {1} times.",uniqueAddressInfoData.Count, uniqueAddressInfoData.Count));
            }

            return res;
        }

        public bool SyncSetSignedDataGroup(ushort ADDR, ushort LEN, int[] data, byte[] ids = null)
        {
            uint[] data_u = data.Select(d => ToUnsigned(d, LEN)).ToArray();

            return SyncSetDataGroup(ADDR, LEN, data_u, ids);
        }

        public bool SyncSetSignedDataGroup(ControlTableAddressInfo addressInfo, int[] data, byte[] ids = null)
        {
            if (!addressInfo.readWrite)
            {
                Debug.LogError(string.Format("[DynamixelForUnity] Control table data field: {0} is Readonly!", addressInfo));
                return false;
            }
            return SyncSetSignedDataGroup(addressInfo.address, addressInfo.size, data, ids);
        }

        /// <summary>
        /// Signed form of SyncSetDataGroupMultiModels: the grouping is the same, each group goes
        /// through SyncSetSignedDataGroup for two's-complement encoding, and the same skip and
        /// empty-group rules apply.
        /// </summary>
        public bool SyncSetSignedDataGroupMultiModels(string dataName, int[] data, byte[] ids = null)
        {
            if (ids == null)
            {
                if (idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return false;
                }
                ids = idsForUse;
            }

            if (ids.Length == 0)
            {
                Debug.LogWarning("[DynamixelForUnity] servomotor control IDs are not set.");
                return false;
            }

            if (data.Length != ids.Length)
            {
                Debug.LogError("[DynamixelForUnity] data length is not equal to Dynamixel servomotors set for control!");
                return false;
            }
            var idToModelDictionary = ids.ToDictionary(id => id,id => modelNumbers[id]);
            var uniqueAddressInfoData = new Dictionary<ControlTableAddressInfo, (List<byte> ids, List<int> data)>();
            for (int i = 0; i < ids.Length; i++)
            {
                int modelNumber = idToModelDictionary[ids[i]];
                if (ControlTables.Contains(modelNumber, dataName))
                {
                    ControlTableAddressInfo  addressInfo = ControlTables[modelNumber, dataName];
                    if (!uniqueAddressInfoData.ContainsKey(addressInfo))
                    {
                        uniqueAddressInfoData[addressInfo] = (new List<byte>(), new List<int>());
                    }
                    uniqueAddressInfoData[addressInfo].ids.Add(ids[i]);
                    uniqueAddressInfoData[addressInfo].data.Add(data[i]);
                }
            }
            bool res = true;

            foreach (var group in uniqueAddressInfoData)
            {
                res &= SyncSetSignedDataGroup(group.Key, group.Value.data.ToArray(), group.Value.ids.ToArray());
            }
            if (showMessage)
            {
                Debug.Log(string.Format("Unique AddressInfos count: {0}. Ran SyncSetSignedDataGroup {1} times.", uniqueAddressInfoData.Count, uniqueAddressInfoData.Count));
            }


            return res;
        }


        /// <summary>
        /// Reads one field from several servos in one sync-read packet and returns the values in
        /// the order of ids. It returns null on a license, connection or default-ID failure, or if
        /// any ID has no data after the transfer.
        /// </summary>
        public uint[] SyncGetDataGroup(ushort ADDR, ushort LEN, byte[] ids = null)
        {
            if (!CheckVerification()) { return null; }

            if (!CheckConnection())
            {
                return null;
            }

            if (ids == null)
            {
                if (idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return null;
                }
                else
                {
                    ids = this.idsForUse;
                }
            }
            uint[] data = new uint[ids.Length];

            int group_num = core.groupSyncRead(portNum, PROTOCOL_VERSION, ADDR, LEN);
            foreach (byte _id in ids)
            {
                // An ID that cannot be added is only logged; it then fails the availability check
                // below, so the call returns null.
                if (!core.groupSyncReadAddParam(group_num, _id))
                {
                    Debug.LogError("[DynamixelForUnity] [ID: " + _id + "] groupSyncRead addparam failed");
                }
            }

            core.groupSyncReadTxRxPacket(group_num);
            // The result is logged but not used to decide anything; the per-ID availability check
            // below decides whether data is returned.
            CommunicationResultHandler();


            foreach (byte _id in ids)
            {
                // All IDs are checked before any value is read, so a partial result is never
                // returned.
                if (!core.groupSyncReadIsAvailable(group_num, _id, ADDR, LEN))
                {
                    Debug.LogError("[DynamixelForUnity] [ID: " + _id + "] groupSyncRead getdata failed");
                    core.groupSyncReadClearParam(group_num);
                    return null;
                }
            }
            for (int i = 0; i < ids.Length; i++)
            {
                data[i] = core.groupSyncReadGetData(group_num, ids[i], ADDR, LEN);
            }

            core.groupSyncReadClearParam(group_num);

            return data;
        }

        public uint[] SyncGetDataGroup(ControlTableAddressInfo addressInfo, byte[] ids = null)
        {
            return SyncGetDataGroup(addressInfo.address, addressInfo.size, ids);
        }

        /// <summary>
        /// Multi-model version of SyncGetDataGroup. Besides the IDs, each group keeps the original
        /// index of every ID, so the values are put back where the caller's ids expect them. IDs
        /// whose model lacks the field are left at 0.
        /// </summary>
        public uint[] SyncGetDataGroupMultiModels(string dataName, byte[] ids = null)
        {
            if (ids == null)
            {
                if (idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return null;
                }
                ids = idsForUse;
            }

            if (ids.Length == 0)
            {
                Debug.LogWarning("[DynamixelForUnity] IDs is zero length.");
                return null;
            }
            var idToModelDictionary = ids.ToDictionary(id => id,id => modelNumbers[id]);

            // Example: ids [3, 1, 2] where only 3 is a different model give one group with index
            // [0] and another with indices [1, 2].
            var uniqueAddressInfoData = new Dictionary<ControlTableAddressInfo, (List<byte> ids,List<int> indices)>();

            for (int i = 0; i < ids.Length; i++)
            {
                int modelNumber = idToModelDictionary[ids[i]];
                if (ControlTables.Contains(modelNumber, dataName))
                {
                    ControlTableAddressInfo addressInfo = ControlTables[modelNumber, dataName];
                    if (!uniqueAddressInfoData.ContainsKey(addressInfo))
                    {
                        uniqueAddressInfoData[addressInfo] = (new List<byte>(), new List<int>());
                    }
                    uniqueAddressInfoData[addressInfo].ids.Add(ids[i]);
                    uniqueAddressInfoData[addressInfo].indices.Add(i);
                }
            }

            // Sized to the full input so that IDs skipped for lacking the field keep the default
            // 0.
            uint[] res = new uint[ids.Length];

            foreach (var group in uniqueAddressInfoData)
            {
                var correspondingIDIndices = group.Value.indices;
                var data = SyncGetDataGroup(group.Key, group.Value.ids.ToArray());
                // One failed group throws away the values already read and returns null for the
                // whole call.
                if (data == null)
                {
                    return null;
                }
                for (int i = 0; i < correspondingIDIndices.Count; i++)
                {
                    res[correspondingIDIndices[i]] = data[i];
                }
            }
            if (showMessage)
            {
                Debug.Log(string.Format("Unique AddressInfos count: {0}. Ran SyncGetDataGroup {1} times.", uniqueAddressInfoData.Count, uniqueAddressInfoData.Count));
            }

            return res;

        }

        /// <summary>
        /// The null-conditional passes a failed read through as null rather than converting it.
        /// </summary>
        public int[] SyncGetSignedDataGroup(ushort ADDR, ushort LEN, byte[] ids = null)
        {
            return SyncGetDataGroup(ADDR, LEN, ids)?.Select(d => ToSigned(d, LEN)).ToArray();
        }

        public int[] SyncGetSignedDataGroup(ControlTableAddressInfo addressInfo, byte[] ids = null)
        {
            return SyncGetSignedDataGroup(addressInfo.address, addressInfo.size, ids);
        }

        /// <summary>
        /// Signed form of SyncGetDataGroupMultiModels, with the same index mapping, 0 for skipped
        /// IDs and null when any group fails.
        /// </summary>
        public int[] SyncGetSignedDataGroupMultiModels(string dataName, byte[] ids = null)
        {
            if (ids == null)
            {
                if (idsForUse == null)
                {
                    Debug.LogError("[DynamixelForUnity] IDs for use are not set. Please set IDs for use by SetUp method or SetIDsForUse method.");
                    return null;
                }
                ids = idsForUse;
            }

            if (ids.Length == 0)
            {
                Debug.LogWarning("[DynamixelForUnity] IDs is zero length.");
                return null;
            }
            var idToModelDictionary = ids.ToDictionary(id => id,id => modelNumbers[id]);
            var uniqueAddressInfoData = new Dictionary<ControlTableAddressInfo, (List<byte> ids, List<int> indices)>();
            for (int i = 0; i < ids.Length; i++)
            {
                int modelNumber = idToModelDictionary[ids[i]];
                if (ControlTables.Contains(modelNumber, dataName))
                {
                    ControlTableAddressInfo addressInfo = ControlTables[modelNumber, dataName];
                    if (!uniqueAddressInfoData.ContainsKey(addressInfo))
                    {
                        uniqueAddressInfoData[addressInfo] = (new List<byte>(), new List<int>());
                    }

                    uniqueAddressInfoData[addressInfo].ids.Add(ids[i]);
                    uniqueAddressInfoData[addressInfo].indices.Add(i);
                }
            }

            int[] res = new int[ids.Length];

            foreach (var group in uniqueAddressInfoData)
            {
                var correspondingIDIndices = group.Value.indices;
                var data = SyncGetSignedDataGroup(group.Key, group.Value.ids.ToArray());
                if (data == null)
                {
                    return null;
                }
                for (int i = 0; i < correspondingIDIndices.Count; i++)
                {
                    res[correspondingIDIndices[i]] = data[i];
                }
            }
            if (showMessage)
            {
                Debug.Log(string.Format("Unique AddressInfos count: {0}. Ran SyncGetSignedDataGroup {1} times.", uniqueAddressInfoData.Count, uniqueAddressInfoData.Count));
            }
            return res;

        }
        /// <summary>
        /// Returns a packet object bound to this port, this component and core, or null when
        /// unlicensed or disconnected; the call uses up an unlicensed operation like a transfer
        /// does.
        /// </summary>
        public BulkReadPacket BulkGetDataGroup()
        {
            if (!CheckVerification()) { return null; }

            if (!CheckConnection())
            {
                return null;
            }
            return new BulkReadPacket(portNum, this, core);
        }
        /// <summary>
        /// Same gating as BulkGetDataGroup, returning a write packet on the same port and Core.
        /// </summary>
        public BulkWritePacket BulkSetDataGroup()
        {
            if (!CheckVerification()) { return null; }

            if (!CheckConnection())
            {
                return null;
            }
            return new BulkWritePacket(portNum, this, core);
        }

        /// <summary>
        /// Caps a signed value to the field's signed range, then keeps its two's-complement bits as
        /// an unsigned value. For LEN 2, -1 becomes 65535 and 40000 is capped to 32767. For LEN 4,
        /// the bits are reinterpreted with no capping.
        /// </summary>
        uint ToUnsigned(int data, ushort LEN)
        {
            if (LEN == 4)
            {
                return (uint)data;
            }
            else if (LEN == 2)
            {
                // The comparison is strict, so 32767 falls through to MaxValue itself and comes
                // out unchanged.
                data = (data < short.MaxValue) ? data : short.MaxValue;
                data = (data > short.MinValue) ? data : short.MinValue;
                return (ushort)(short)data;
            }
            else if (LEN == 1)
            {
                // For LEN 1, -1 becomes 255 and 200 is capped to 127.
                data = (data < sbyte.MaxValue) ? data : sbyte.MaxValue;
                data = (data > sbyte.MinValue) ? data : sbyte.MinValue;
                return (byte)(sbyte)data;
            }
            // Any other LEN gets a plain bit cast, as for 4 bytes.
            return (uint)data;
        }

        /// <summary>
        /// Reverses ToUnsigned by reading the low LEN bytes as two's complement. For LEN 2, 65535
        /// becomes -1 and 32768 becomes -32768; anything above 65535 is capped to 65535 and so
        /// reads as -1.
        /// </summary>
        int ToSigned(uint data, ushort LEN)
        {
            if (LEN == 4)
            {
                return (int)data;
            }
            else if (LEN == 2)
            {
                data = (data < ushort.MaxValue) ? data : ushort.MaxValue;
                return (short)(ushort)data;
            }
            else if (LEN == 1)
            {
                // For LEN 1, 255 becomes -1 and 128 becomes -128.
                data = (data < byte.MaxValue) ? data : byte.MaxValue;
                return (sbyte)(byte)data;
            }
            return (int)data;
        }
  }

}
