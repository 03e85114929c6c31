namespace Privalix.Forms
{
    using System.Windows.Forms;
    using System.Text;
    using System;
    using System.IO;
    using System.Collections;
    using TwinCAT.Ads;

    /// <summary>
    /// Keeps one ADS client and one list of value-change registrations for screen controls.
    /// Registrations outlive PLC stop/run cycles: they are dropped from the runtime on Stop or
    /// Reset and registered again on the next Run.
    /// </summary>
    public class TcAdsPlcClient : TcAdsClientConnect, IAdsPlcClient
    {
        /// <summary>
        /// Poll period in milliseconds for the symbol version and online change checks in
        /// timerSymbolControl_Tick.
        /// </summary>
        private const int TimerSymbolControlInterval = 4000;

        private TwinCAT.Ads.TcAdsClient adsClient = null;
        private TwinCAT.Ads.TcAdsSymbolInfoLoader symbolLoader = null;
        /// <summary>
        /// Every registration made through AddPlcDeviceNotification is kept here, whether or not it
        /// currently holds an ADS handle. ConnectPlcObjects walks this list to register them again.
        /// </summary>
        private TcAdsNotificationList plcNotifications;
        /// <summary>
        /// Reads from adsStreamPlcConnect with Encoding.Default. It is created together with that
        /// stream in ConnectPlcObjects, so they always belong to the same pair.
        /// </summary>
        private BinaryReader binReadPlcConnect;
        /// <summary>
        /// One shared buffer that all device notifications write into. Each callback positions it
        /// at its own e.Offset before reading.
        /// </summary>
        private AdsStream adsStreamPlcConnect;
        private Timer timerSymbolControl;
        /// <summary>
        /// Last online change count that was seen. The timer compares against it to decide when to
        /// reload the symbol table.
        /// </summary>
        private int onlineChangeCount;
        private string plcProjectName;

        /// <summary>   Default constructor. </summary>
        public TcAdsPlcClient() : this(801, "")
        {
            
        }

        /// <summary>   Constructor. </summary>
        /// <param name="portNr">   The port nr. </param>
        /// <param name="netId">    Identifier for the net. </param>
        public TcAdsPlcClient(int portNr, string netId): base(netId)
        {
            ClientNetId = netId;
            ClientPortNr = portNr;

            // This is a Windows Forms timer, so its Tick runs on the UI thread that created this
            // object.
            timerSymbolControl = new Timer();
            timerSymbolControl.Tick += new System.EventHandler(timerSymbolControl_Tick);
            timerSymbolControl.Interval = TimerSymbolControlInterval;

            plcNotifications = new TcAdsNotificationList();
            // The base connection reports runtime state through this event. Start and Run lead to
            // Connect, and every other state leads to Disconnect(0).
            TcClientConnect += new TcAdsStateChangedEventHandler(TcAdsPlcClient_TcClientConnect);

        }

        /// <summary>   Connects. </summary>
        /// <param name="netId">    Identifier for the net. </param>
        /// <param name="svrPort">  The service port. </param>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        public bool Connect(string netId, int svrPort)
        {
            // Stays false unless the runtime is in a running state by the end of the switch below.
            bool returnValue = false;

            // A second call while connected is refused rather than replacing adsClient and leaving
            // the first client undisposed.
            if (ClientIsConnected)
                return false;

            // A client left by a failed connect, or by one made while the PLC was stopped, is
            // released before it is replaced.
            if (adsClient != null)
                Disconnect(0);
            adsClient = new TwinCAT.Ads.TcAdsClient();
            try
            {
                // On failure the new client object stays assigned to adsClient. Disconnect, or
                // the next Connect, disposes it.
                adsClient.Connect(netId, svrPort);
            }
            catch (System.Exception err)
            {
                FireError(this, err);
                return false;
            }
            //Check whether the ADS device is online
            StateInfo stateInfo;
            try
            {
                // This first probe only checks that the device answers. An Invalid state, or an
                // exception, returns false before any event handler is attached.
                adsClient.TryReadState(out stateInfo);
                if(stateInfo.AdsState == AdsState.Invalid)
                    return false;
            }
            catch
            {
                return false;
            }
            try
            {
                //Register the event handlers
                adsClient.AdsSymbolVersionChanged += new EventHandler(TcPlcClient_AdsSymbolVersionChanged);
                // The handlers are attached before the state is read again, so a state change that
                // happens right after the read is still delivered.
                adsClient.AdsStateChanged += new AdsStateChangedEventHandler(TcPlcClient_AdsStateChanged);

                //Check in which state the ADS server is and simulate that ADS server just switch into this state.
                adsClient.TryReadState(out stateInfo);

                // The handler is called by hand with the current state, so the same code path runs
                // whether the runtime was already in this state or enters it later.
                switch (stateInfo.AdsState)
                {
                    case AdsState.Invalid:
                        FireError(this, "Error trying to connect Plc client!");
                        returnValue = false;
                        break;
                    // In Stop the handler runs, but ClientIsConnected stays false and the timer
                    // stays off. The method returns false.
                    case AdsState.Stop:
                        AdsStateChangedEventArgs evt = new AdsStateChangedEventArgs(stateInfo);
                        TcPlcClient_AdsStateChanged(this, evt);
                        break;
                    default:
                        // Any state other than Invalid or Stop counts as connected and starts the
                        // symbol-version timer. The handler itself only acts on Start, Run, Stop
                        // and Reset.
                        ClientIsConnected = true;
                        AdsStateChangedEventArgs e = new AdsStateChangedEventArgs(stateInfo);
                        TcPlcClient_AdsStateChanged(this, e);
                        timerSymbolControl.Enabled = true;
                        returnValue = true;
                        break;
                }
            }
            catch (System.Exception err)
            {
                // Errors after the handlers are attached are only reported. The handlers remain
                // subscribed and the return value keeps whatever the switch had set.
                FireError(this, "Error trying to connect Plc client!" + err.Message);
            }
            return returnValue;
        }


        /// <summary> Disconnects timeout. </summary>
        /// <param name="timeout">  The timeout. </param>
        public void Disconnect(int timeout)
        {
            try
            {
                if (adsClient != null)
                {
                    // The timer is stopped first so a Tick cannot use adsClient while it is being
                    // disposed.
                    timerSymbolControl.Enabled = false;
                    // A timeout of 0 keeps the client's current timeout. Any other value applies
                    // to the notification deletes that follow.
                    if (timeout != 0)
                        adsClient.Timeout = timeout;

                    // Passing true first pushes a null value to every registered control, then
                    // deletes the ADS notifications.
                    this.DisconnectPlcObjects(true);
                    adsClient.Dispose();
                }
            }
            catch
            {
            }
            adsClient = null;

            ClientIsConnected = false;
        }


        ///
        /// <summary>   ADS State info. </summary>
        ///
        /// <returns>   StateInfo. </returns>
        ///
        public TwinCAT.Ads.StateInfo ReadStateInfo()
        {
            try
            {
                // With no client this throws an AdsErrorException with PortDisabled rather than
                // returning a default StateInfo.
                if (adsClient != null)
                {
                    StateInfo sinfo;
                    adsClient.TryReadState(out sinfo);
                    return sinfo;
                }
                else
                {
                    throw new AdsErrorException("PLC client not connected.", AdsErrorCode.PortDisabled);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>    Gets the type arguments for the strig. </summary>
        ///
        /// <param name="str">           The text. </param>
        /// <param name="stringLength">  [in,out] Length of the stri. </param>
        ///
        /// <returns>   true if type arguments, false if not. </returns>
        ///
        public bool GetBigTypeArgs(string str, ref int stringLength)
        {
            // The array bounds are parsed but thrown away here. Only the string length is
            // returned.
            int startIdx = 0;
            int endIdx = 0;
            return this.GetBigTypeArgs(str, ref startIdx, ref endIdx, ref stringLength);
        }

        ///
        /// <summary>   Gets the array  string dimensions and size. </summary>
        ///
        /// <param name="str">           The text. </param>
        /// <param name="startIdx">    [in,out] Zero-based index of the start. </param>
        /// <param name="endIdx">      [in,out] Zero-based index of the end. </param>
        /// <param name="stringLength">  [in,out] Length of the stri. </param>
        ///
        /// <returns>   true if type arguments, false if not. </returns>
        ///
        public bool GetBigTypeArgs(string str, ref int startIdx, ref int endIdx, ref int stringLength)
        {
            // Parses a type text of the form "ARRAY [a..b] OF STRING(n)". For example, "ARRAY
            // [0..9] OF STRING(80)" splits into "", "0", "9", "80", "", which gives start 0, end 9
            // and length 80.
            string[] separators = { "ARRAY [", "..", "] OF STRING(", ")" };
            string[] splitted = str.Split(separators, StringSplitOptions.None);
            // Fewer than five parts means the text does not have that form. In that case the ref
            // values are left unchanged.
            if (splitted.Length > 4)
            {
                // int.Parse throws FormatException if a part is not a plain integer, for example
                // when a bound is a named constant.
                startIdx = int.Parse(splitted[1]);
                endIdx = int.Parse(splitted[2]);
                stringLength = int.Parse(splitted[3]);
                return true;
            }
            else
                return false;
        }

        /// <summary> Set up a Device Notification. </summary>
        /// <param name="userControl">      The user control. </param>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="handler">          The handler. </param>
        /// <param name="cycleTime">        The cycle time. </param>
        /// <param name="transMode">        The trans mode. </param>
        /// <param name="connectionTag">    The connection tag. </param>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        public bool AddPlcDeviceNotification(object userControl, string plcVariableName, TcPlcValueChangedEventHandler handler, int cycleTime, TwinCAT.Ads.AdsTransMode transMode, object connectionTag)
        {
            bool returnValue = false;
            int notificationHandle = 0;
            // Every path below stores the registration in plcNotifications, so ConnectPlcObjects
            // can retry it on the next Run even when it is not connected now.
            try
            {
                if (this.ClientIsRunning)
                {
                    // symbolLoader exists only after ConnectPlcObjects has run for the current Run
                    // state.
                    TwinCAT.Ads.ITcAdsSymbol symbol = symbolLoader.FindSymbol(plcVariableName);
                    if (symbol != null)
                    {
                        // The handler is passed as ADS user data. TcPlcClient_AdsNotification
                        // casts e.UserData back to TcPlcValueChangedEventHandler to call it.
                        notificationHandle = adsClient.AddDeviceNotification(symbol.IndexGroup, symbol.IndexOffset, adsStreamPlcConnect, 0, symbol.Size, transMode, cycleTime, 0, handler);
                    }
                    // A handle of 0 means either that the symbol was not found or that the
                    // registration returned no handle. Both cases are treated as failure.
                    if (notificationHandle != 0)
                    {
                        TcAdsNotificationItem plcNotification = new TcAdsNotificationItem(userControl, plcVariableName, handler, cycleTime, transMode, notificationHandle, symbol, connectionTag);
                        plcNotifications.Add(plcNotification);
                        returnValue = true;
                    }
                    else
                    {
                        // The item is kept without a symbol or handle, so a later Run can find the
                        // variable if it appears after an online change.
                        TcAdsNotificationItem plcNotification = new TcAdsNotificationItem(userControl, plcVariableName, handler, cycleTime, transMode, connectionTag);
                        plcNotifications.Add(plcNotification);
                        returnValue = false;
                        FireError("Unable to connect PLC variable: " + plcVariableName);
                        // This shows a modal box on the calling thread, in addition to raising the
                        // error event.
                        System.Windows.Forms.MessageBox.Show("Unable to connect PLC variable: " + plcVariableName);
                    }
                }
                else
                {
                    // While the PLC is not running, the registration is only remembered and counts
                    // as success. It is registered with ADS in ConnectPlcObjects.
                    TcAdsNotificationItem plcNotification = new TcAdsNotificationItem(userControl, plcVariableName, handler, cycleTime, transMode, connectionTag);
                    plcNotifications.Add(plcNotification);
                    returnValue = true;
                }
            }
            catch (System.Exception err)
            {
                returnValue = false;
                FireError("Unable to connect PLC variable: " + plcVariableName + " " + err.Message);
            }
            return returnValue;
        }

        /// <summary> Deletes the plc device notification. </summary>
        /// <param name="plcVariableName">   Name of the plc variable. </param>
        /// <param name="plcVariableHandler">   The handler. </param>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        public bool DeletePlcDeviceNotification(string plcVariableName, TcPlcValueChangedEventHandler plcVariableHandler)
        {
            bool returnValue = false;
            try
            {
                // Only the first item matching both the name and the handler is removed.
                // Registering the same pair twice needs two calls.
                foreach (TcAdsNotificationItem item in plcNotifications.PlcNotificationItemList)
                {
                    if (item.Name == plcVariableName && item.ValueChangedEvent == plcVariableHandler)
                    {
                        // A handle of 0 marks an item that was never registered, or that was
                        // deregistered on stop, so there is nothing to delete in the runtime.
                        if (item.NotificationHandle != 0)
                        {
                            adsClient.DeleteDeviceNotification(item.NotificationHandle);
                        }
                        plcNotifications.Remove(item);
                        returnValue = true;
                        // The loop must end right after Remove, because changing the list while a
                        // foreach is running over it throws.
                        break;
                    }
                }
            }
            catch
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>   Executes the 'TC client connect' action. </summary>
        /// <param name="state">    The state. </param>
        private void TcAdsPlcClient_TcClientConnect(AdsState state)
        {
            if (state == AdsState.Start || state == AdsState.Run)
            {
                this.Connect(ClientNetId, ClientPortNr);
            }
            else
            {
                this.Disconnect(0);
            }
        }

        /// <summary>   Callback, called when the TC plc client ads symbol version changed. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        private void TcPlcClient_AdsSymbolVersionChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>   Executes the 'TC PLC client ads state changed' action. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Ads State information. </param>
        private void TcPlcClient_AdsStateChanged(object sender, AdsStateChangedEventArgs e)
        {
            try
            {
                // The state is read again instead of taking it from e, so the switch always acts
                // on the runtime's current state.
                StateInfo stateInfo = adsClient.ReadState();
                switch (stateInfo.AdsState)
                {
                    case AdsState.Start:
                        AdsClientState = stateInfo.AdsState;
                        break;
                    case AdsState.Run:
                        // The symbol version is captured before ConnectPlcObjects builds the
                        // loader. The timer later compares new readings against this value.
                        SymbolVersion = ReadSymbolVersion();
                        
                        // ConnectPlcObjects returns early if a loader already exists, so repeated
                        // Run events do not register notifications twice.
                        ConnectPlcObjects();
                        AdsClientState = stateInfo.AdsState;
                        // These two reads come after AdsClientState is set to Run, because
                        // ReadSymbol refuses to run when ClientIsRunning is false.
                        onlineChangeCount = ReadOnlineChangeCount();
                        PlcProjectName = ReadProjectName();
                        break;
                    case AdsState.Stop:
                        AdsClientState = stateInfo.AdsState;
                        // Passing false deregisters without pushing null values to the controls.
                        // Disconnect is the only caller that passes true.
                        DisconnectPlcObjects(false);
                        break;
                    case AdsState.Reset:
                        AdsClientState = stateInfo.AdsState;
                        DisconnectPlcObjects(false);
                        break;
                }
            }
            catch
            {
                // Any failure to read the state is handled as a stop, so the notifications are
                // released and the symbol loader is dropped.
                AdsClientState = AdsState.Stop;
                DisconnectPlcObjects(false);
            }
        }



        /// <summary>   Searches for the first plc notification. </summary>
        /// <param name="plcVar">   The plc variable. </param>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        private bool FindPlcNotification(TcAdsNotificationItem plcVar)
        {
            if (glHandle == plcVar.NotificationHandle)
                return true;
            else
                return false;
        }

        /// <summary>
        /// This is set in TcPlcClient_AdsNotification just before Find runs. It carries the handle
        /// into FindPlcNotification.
        /// </summary>
        private int glHandle;
        /// <summary>   Executes the 'TC plc client ADS notification' action. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Ads Notification Event Arguments. </param>
        private void TcPlcClient_AdsNotification(object sender, AdsNotificationEventArgs e)
        {
            // All notifications share one stream. Moving to e.Offset makes binReadPlcConnect read
            // this notification's bytes.
            e.DataStream.Position = e.Offset;
            TcPlcValueChangedEventHandler plcEvent = (TcPlcValueChangedEventHandler)e.UserData;
            if (plcEvent != null)
            {
                // glHandle must be assigned before Find, because the predicate reads it.
                glHandle = e.NotificationHandle;
                TcAdsNotificationItem plcVar = plcNotifications.PlcNotificationItemList.Find(new Predicate<TcAdsNotificationItem>(FindPlcNotification));

                if (plcVar != null)
                {
                    plcVar.NotificationEventArgs = e;
                    // The value is decoded from the shared stream according to the symbol saved at
                    // registration time.
                    plcVar.PlcObject = ReadData(plcVar.Symbol, binReadPlcConnect); 

                    plcEvent(sender, plcVar);

                }
            }
        }


        /// <summary>   Gets the value of the data object from PLC. </summary>
        /// <param name="symbol">       The symbol. </param>
        /// <param name="binReader">    The bin reader. </param>
        /// <returns>   The data. </returns>
        private object ReadData(ITcAdsSymbol symbol, BinaryReader binReader)
        {
            uint i = 0;
            bool[] bValArray;
            sbyte[] cSbyte;
            short[] cShort;
            int[] cInt;
            Int64[] cInt64;
            byte[] cByte;
            ushort[] cUshort;
            uint[] cUint;
            UInt64[] cUint64;
            float[] cFloat;
            double[] cDouble;
            int startIdx, endIdx, stringLength;


            bool isStringArray;
            // Arrays are detected by the type text starting with "ARR". A type text shorter than
            // three characters makes Substring throw.
            if (symbol.Type.Substring(0, 3) != "ARR")
            {
                switch (symbol.Datatype)
                {

                    case AdsDatatypeId.ADST_BIT:
                        return binReader.ReadBoolean();
                    case AdsDatatypeId.ADST_INT8:
                        return binReader.ReadSByte();
                    case AdsDatatypeId.ADST_INT16:
                        return binReader.ReadInt16();
                    case AdsDatatypeId.ADST_INT32:
                        return binReader.ReadInt32();
                    case AdsDatatypeId.ADST_INT64:
                        return binReader.ReadInt64();
                    case AdsDatatypeId.ADST_UINT8:
                        return binReader.ReadByte();
                    case AdsDatatypeId.ADST_UINT16:
                        return binReader.ReadUInt16();
                    case AdsDatatypeId.ADST_UINT32:
                        return binReader.ReadUInt32();
                    case AdsDatatypeId.ADST_UINT64:
                        return binReader.ReadUInt64();
                    case AdsDatatypeId.ADST_REAL32:
                        return binReader.ReadSingle();
                    case AdsDatatypeId.ADST_REAL64:
                        return binReader.ReadDouble();
                    case AdsDatatypeId.ADST_STRING:
                        // Always consumes 255 characters, whatever the declared string length is;
                        // the value ends at its terminator.
                        return GetString(new string(binReader.ReadChars(255)));
                    default:
                        return null;
                }
            }
            else
            {
                switch (symbol.Datatype)
                {
                    case AdsDatatypeId.ADST_BIT:
                        // Size is in bytes, and one byte is read per BOOL, so Size gives the
                        // element count.
                        bValArray = new bool[symbol.Size];
                        for (i = 0; i < symbol.Size; i++)
                        {
                            bValArray[i] = binReader.ReadBoolean();
                        }
                        return bValArray;
                    case AdsDatatypeId.ADST_INT8:

                        cSbyte = new sbyte[symbol.Size];
                        for (i = 0; i < symbol.Size; i++)
                        {
                            cSbyte[i] = binReader.ReadSByte();
                        }
                        return cSbyte;

                    case AdsDatatypeId.ADST_INT16:
                        // Size is in bytes. For example, an ARRAY [0..9] OF INT has Size 20, which
                        // gives 10 Int16 values. The same division by 2, 4 or 8 is used for the
                        // wider types below.
                        cShort = new short[symbol.Size / 2];
                        for (i = 0; i < symbol.Size / 2; i++)
                        {
                            cShort[i] = binReader.ReadInt16();
                        }
                        return cShort;

                    case AdsDatatypeId.ADST_INT32:

                        cInt = new int[symbol.Size / 4];
                        for (i = 0; i < symbol.Size / 4; i++)
                        {
                            cInt[i] = binReader.ReadInt32();
                        }
                        return cInt;

                    case AdsDatatypeId.ADST_INT64:

                        cInt64 = new Int64[symbol.Size / 8];
                        for (i = 0; i < symbol.Size / 8; i++)
                        {
                            cInt64[i] = binReader.ReadInt64();
                        }
                        return cInt64;

                    case AdsDatatypeId.ADST_UINT8:
                        cByte = new byte[symbol.Size];
                        for (i = 0; i < symbol.Size; i++)
                        {
                            cByte[i] = binReader.ReadByte();
                        }
                        return cByte;
                    case AdsDatatypeId.ADST_UINT16:
                        cUshort = new ushort[symbol.Size / 2];
                        for (i = 0; i < symbol.Size / 2; i++)
                        {
                            cUshort[i] = binReader.ReadUInt16();
                        }
                        return cUshort;
                    case AdsDatatypeId.ADST_UINT32:
                        cUint = new uint[symbol.Size / 4];
                        for (i = 0; i < symbol.Size / 4; i++)
                        {
                            cUint[i] = binReader.ReadUInt32();
                        }
                        return cUint;
                    case AdsDatatypeId.ADST_UINT64:
                        cUint64 = new UInt64[symbol.Size / 8];
                        for (i = 0; i < symbol.Size / 8; i++)
                        {
                            cUint64[i] = binReader.ReadUInt64();
                        }
                        return cUint64;
                    case AdsDatatypeId.ADST_REAL32:
                        cFloat = new float[symbol.Size / 4];
                        for (i = 0; i < symbol.Size / 4; i++)
                        {
                            cFloat[i] = binReader.ReadSingle();
                        }
                        return cFloat;

                    case AdsDatatypeId.ADST_REAL64:
                        cDouble = new double[symbol.Size / 8];
                        for (i = 0; i < symbol.Size / 8; i++)
                        {
                            cDouble[i] = binReader.ReadDouble();
                        }
                        return cDouble;

                    case AdsDatatypeId.ADST_STRING:
                        return new string(binReader.ReadChars(255));

                    // Arrays of strings come through as ADST_BIGTYPE and are recognised by their
                    // type text.
                    case AdsDatatypeId.ADST_BIGTYPE:
                        startIdx = 0;
                        endIdx = 0;
                        stringLength = 0;
                        isStringArray = GetBigTypeArgs(symbol.Type, ref startIdx, ref endIdx, ref stringLength);
                        // The bounds are inclusive. For example, [0..9] gives 10 elements.
                        int size = (endIdx - startIdx) + 1;
                        if (isStringArray)
                        {
                            string[] strArray = new string[size];
                            for (i = 0; i < size; i++)
                            {
                                // Each element takes its declared length plus one character for
                                // the terminator. With STRING(80), 81 characters are read per
                                // element.
                                strArray[i] = GetString(new string(binReader.ReadChars(stringLength + 1)));
                            }
                            return strArray;
                        }
                        // A BIGTYPE that is not a string array falls through to the null return
                        // below.
                        break;
                }
            }
            return null;
        }


        /// <summary>   Reads the TC plc client symbol. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <returns>   The PLC symbol. </returns>
        public object ReadSymbol(string plcVariableName)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                // The lookup uses the cached loader table, which is reloaded when the online
                // change count moves.
                TwinCAT.Ads.ITcAdsSymbol symbol = symbolLoader.FindSymbol(plcVariableName);
                if (symbol != null)
                {
                    return adsClient.ReadSymbol(symbol);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Reads a TC plc client symbol. </summary>
        /// <param name="plcVariableName"> Name of the plc variable. </param>
        /// <param name="symbol"> The symbol instance to be used as output. </param>
        /// <returns> The symbol from PLC. </returns>
        ///
        public object ReadSymbol(string plcVariableName, out ITcAdsSymbol symbol)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                symbol = symbolLoader.FindSymbol(plcVariableName);
                if (symbol != null)
                {
                    return adsClient.ReadSymbol(symbol);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Reads the TC plc client symbol. </summary>
        /// <param name="plcVariableName"> Name of the plc variable. </param>
        ///  <param name="type"> The type. </param>
        /// <param name="reloadSymbolInfo"> True to reload symbol information. </param>
        /// <returns> The symbol from PLC. </returns>
        ///
        public object ReadSymbol(string plcVariableName, Type type, bool reloadSymbolInfo)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                // This goes to the library directly, without the local symbol table.
                // reloadSymbolInfo controls whether the library refreshes its own symbol
                // information.
                return adsClient.ReadSymbol(plcVariableName, type, reloadSymbolInfo);
            }
            catch (System.Exception err)
            {
                throw err;
            }

        }

        ///
        /// <summary>   Reads the plc value symbol in any type of ADS. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="type">             The type. </param>
        /// <returns>   Value from the plc variable as an object. </returns>
        ///
        public object ReadAny(string plcVariableName, Type type)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                TwinCAT.Ads.ITcAdsSymbol symbol = symbolLoader.FindSymbol(plcVariableName);
                if (symbol != null)
                {
                    return adsClient.ReadAny(symbol.IndexGroup, symbol.IndexOffset, type);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Reads the plc value of indexGroup and indexOffset in any type of ADS. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="type">             The type. </param>
        /// <param name="args">             The arguments. </param>
        /// <returns>   Value from the plc variable as an object. </returns>
        ///
        public object ReadAny(string plcVariableName, Type type, int[] args)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                TwinCAT.Ads.ITcAdsSymbol symbol = symbolLoader.FindSymbol(plcVariableName);
                if (symbol != null)
                {
                    return adsClient.ReadAny(symbol.IndexGroup, symbol.IndexOffset, type, args);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Reads value of indexGroup and indexOffset from the plc in any type of ADS. </summary>
        /// <param name="indexGroup">       Zero-based index of the group. </param>
        /// <param name="indexOffset">      Zero-based index of the offset. </param>
        /// <param name="type">             The type. </param>
        /// <param name="args">             The arguments. </param>
        /// <returns>   Value indexed by indexGroup and indexOffset from the plc </returns>
        ///
        public object ReadAny(long indexGroup, long indexOffset, Type type, int[] args)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                return adsClient.ReadAny(indexGroup, indexOffset, type, args);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }
        ///
        /// <summary>   Reads a plc data of the plc variable in the data stream. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="dataStream">       [in,out] The data stream. </param>
        /// <returns>   Number of read objects. </returns>
        ///
        public int Read(string plcVariableName, ref AdsStream dataStream)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                // Unlike the other name-based calls, this asks the runtime for symbol information
                // instead of using symbolLoader.
                TwinCAT.Ads.ITcAdsSymbol symbol = adsClient.ReadSymbolInfo(plcVariableName);
                if (symbol != null)
                {
                    return adsClient.Read(symbol.IndexGroup, symbol.IndexOffset, dataStream);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Reads a plc data from plc and store in data stream. </summary>
        /// <param name="indexGroup">       Zero-based index of the group. </param>
        /// <param name="indexOffset">      Zero-based index of the offset. </param>
        /// <param name="dataStream">       [in,out] The data stream. </param>
        /// <returns>   Number of read objects. </returns>
        ///
        public int Read(long indexGroup, long indexOffset, ref AdsStream dataStream)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                return adsClient.Read(indexGroup, indexOffset, dataStream);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Reads a plc data from PLC and store in data stream buffer. </summary>
        /// <param name="indexGroup">       Zero-based index of the group. </param>
        /// <param name="indexOffset">      Zero-based index of the offset. </param>
        /// <param name="dataStream">       [in,out] The data stream buffer. </param>
        /// <param name="offset">           The offset in the buffer. </param>
        /// <param name="length">           The length of data to read. </param>
        /// <returns>   Number of read objects from PLC. </returns>
        ///
        public int Read(long indexGroup, long indexOffset, ref AdsStream dataStream, int offset, int length)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                return adsClient.Read(indexGroup, indexOffset, dataStream, offset, length);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Writes a plc variable symbol as an object. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="val">              Value to be written (as a string). </param>
        ///
        public void WriteSymbol(string plcVariableName, object val)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                TwinCAT.Ads.ITcAdsSymbol symbol = symbolLoader.FindSymbol(plcVariableName);
                if (symbol != null)
                {
                    // The value is turned into text with ToString, then parsed again according to
                    // the PLC type in WritePlcSymbol. A null val throws here.
                    WritePlcSymbol(symbol, val.ToString());
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Writes a plc variable symbol. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="valueString">      Value to be written as a string. </param>
        ///
        public void WriteSymbol(string plcVariableName, string valueString)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                TwinCAT.Ads.ITcAdsSymbol symbol = symbolLoader.FindSymbol(plcVariableName);
                if (symbol != null)
                {
                    WritePlcSymbol(symbol, valueString);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Write symbol to PLC. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="value">            Value to be written . </param>
        /// <param name="reloadSymbolInfo"> True to reload symbol information from PLC device. </param>
        ///
        public void WriteSymbol(string plcVariableName, object value, bool reloadSymbolInfo)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                adsClient.WriteSymbol(plcVariableName, value, reloadSymbolInfo);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Write a plc symbol to PLC. </summary>
        /// <param name="symbol">           The plc symbol. </param>
        /// <param name="dataStream">       Data to be held in the AdsStream. </param>
        ///
        public void Write(ITcAdsSymbol symbol, AdsStream dataStream)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                // The stream is passed as the value object, and the library decides how it is
                // converted.
                adsClient.WriteSymbol(symbol, dataStream);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Write a data on a PLC variable symbol to PLC. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="dataStream">       Data to be held in the AdsStream. </param>
        ///
        public void Write(string plcVariableName, AdsStream dataStream)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                // The address is resolved from the runtime, not from the cached symbol table.
                TwinCAT.Ads.ITcAdsSymbol symbol = adsClient.ReadSymbolInfo(plcVariableName);
                if (symbol != null)
                {
                    adsClient.Write(symbol.IndexGroup, symbol.IndexOffset, dataStream);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Write a data on a PLC variable symbol to PLC. </summary>
        /// <param name="indexGroup">       Zero-based index of the group in PLC. </param>
        /// <param name="indexOffset">      Zero-based index of the offset in PLC. </param>
        /// <param name="dataStream">       Data to be held in the AdsStream </param>
        ///
        public void Write(long indexGroup, long indexOffset, AdsStream dataStream)
        {

            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                adsClient.Write(indexGroup, indexOffset, dataStream);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Write a value object to ADS. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="value">            Value to be written. Object type should be base type or array types from Ads.AdsDatatypeId. </param>
        ///
        public void WriteAny(string plcVariableName, object value)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                TwinCAT.Ads.ITcAdsSymbol symbol = symbolLoader.FindSymbol(plcVariableName);
                if (symbol != null)
                {
                    adsClient.WriteAny(symbol.IndexGroup, symbol.IndexOffset, value);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Write the value to ADS. </summary>
        /// <param name="indexGroup">       Zero-based index of the group. </param>
        /// <param name="indexOffset">      Zero-based index of the offset. </param>
        /// <param name="value">            Value to be written. Object type should be base type or array types from Ads.AdsDatatypeId.  </param>
        ///
        public void WriteAny(long indexGroup, long indexOffset, object value)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                adsClient.WriteAny(indexGroup, indexOffset, value);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Writes an any. </summary>
        /// <param name="indexGroup">       Zero-based index of the group. </param>
        /// <param name="indexOffset">      Zero-based index of the offset. </param>
        /// <param name="value">            The value to write. </param>
        /// <param name="args">             Array arguments indexOffset etc. </param>
        ///
        public void WriteAny(long indexGroup, long indexOffset, object value, int[] args)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                adsClient.WriteAny(indexGroup, indexOffset, value, args);
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Writes an any. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="value">            The value. </param>
        /// <param name="args">             Array arguments indexOffset etc. </param>
        ///
        public void WriteAny(string plcVariableName, object value, int[] args)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            try
            {
                TwinCAT.Ads.ITcAdsSymbol symbol = symbolLoader.FindSymbol(plcVariableName);
                if (symbol != null)
                {
                    adsClient.WriteAny(symbol.IndexGroup, symbol.IndexOffset, value, args);
                }
                else
                {
                    throw new AdsDatatypeNotSupportedException("Symbol not found. PLC variable: " + plcVariableName);
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        ///
        /// <summary>   Writes value to PLC if allowed by client symbol table. </summary>
        /// <param name="symbol">       The symbol. </param>
        /// <param name="strValue">     The string value. </param>
        ///
        private void WritePlcSymbol(TwinCAT.Ads.ITcAdsSymbol symbol, string strValue)
        {

            // Parse uses the current culture, so decimal separators in REAL texts follow the
            // machine's settings. Parse failures propagate to the caller. Types not listed are
            // silently not written.
            switch (symbol.Datatype)
            {

                case AdsDatatypeId.ADST_BIT:
                    adsClient.WriteSymbol(symbol, bool.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_INT8:
                    adsClient.WriteSymbol(symbol, sbyte.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_INT16:
                    adsClient.WriteSymbol(symbol, Int16.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_INT32:
                    adsClient.WriteSymbol(symbol, Int32.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_INT64:
                    adsClient.WriteSymbol(symbol, Int64.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_UINT8:
                    adsClient.WriteSymbol(symbol, byte.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_UINT16:
                    adsClient.WriteSymbol(symbol, UInt16.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_UINT32:
                    adsClient.WriteSymbol(symbol, UInt32.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_UINT64:
                    adsClient.WriteSymbol(symbol, UInt64.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_REAL32:
                    adsClient.WriteSymbol(symbol, Single.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_REAL64:
                    adsClient.WriteSymbol(symbol, Double.Parse(strValue));
                    break;

                case AdsDatatypeId.ADST_STRING:
                    adsClient.WriteSymbol(symbol, strValue);
                    break;
            }
        }

        ///
        /// <summary>   Writes a plc variable bool value. </summary>
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        /// <param name="bValue">           true to value. </param>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        ///
        bool Write2(string plcVariableName, bool bValue)
        {
            // An empty name does nothing and still returns true.
            if (plcVariableName != "")
            {
                // A BOOL is written as a single byte, so the stream is one byte long.
                AdsStream writeStream = new AdsStream(sizeof(Byte));
                BinaryWriter binW = new BinaryWriter(writeStream);
                writeStream.Position = 0;
                try
                {

                    DateTime startTime = System.DateTime.Now;

                    // The variable handle is created once and reused for all ten writes, then
                    // released.
                    int hFub = adsClient.CreateVariableHandle(plcVariableName);
                    for (int i = 0; i < 10; i++)
                    {
                        // The position must be reset before each write, or the second write would
                        // go past the one-byte stream.
                        writeStream.Position = 0;
                        binW.Write(bValue);
                        adsClient.Write(hFub, writeStream);
                    }
                    adsClient.DeleteVariableHandle(hFub);

                    TimeSpan t = System.DateTime.Now - startTime;
                    System.Windows.Forms.MessageBox.Show("Passed 10 of SetPlcValue!\n\n" + t.TotalMilliseconds + " ms.", "Test Result", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (System.Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    return false;
                }
            }
            return true;
        }

        ///
        /// <summary>   Reads symbol information on a PLC variable on selected port. </summary>
        ///
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        ///
        /// <returns>   Symbol information. </returns>
        /// 
        public ITcAdsSymbol ReadSymbolInfo(string plcVariableName)
        {
            if (!this.ClientIsRunning)
                throw new AdsErrorException("PLC is not running.", AdsErrorCode.PortDisabled);
            // This asks the runtime directly. A null return means the name was not found.
            return adsClient.ReadSymbolInfo(plcVariableName);

        }

        ///
        /// <summary>   Finds a symbol from the PLC client symbol table. </summary>
        ///
        /// <param name="plcVariableName">  Name of the plc variable. </param>
        ///
        /// <returns>   null if it fails, else the symbol. </returns>
        /// 
        public TcAdsSymbolInfo FindSymbol(string plcVariableName)
        {
            // symbolLoader is null unless the PLC is in Run, so this and the symbol list members
            // below throw NullReferenceException outside that state.
            return symbolLoader.FindSymbol(plcVariableName);
        }

        ///
        /// <summary>   Returns an enumerator that iterates through the TC ADS symbol list. </summary>
        ///
        /// <returns>   An enumerator that allows foreach to be used to process through all items in the collection. </returns>
        /// 
        public virtual IEnumerator GetEnumerator()
        {
            return symbolLoader.GetEnumerator();
        }

        ///
        /// <summary>   Gets the first symbol in the TC ADS symbol list. </summary>
        ///
        /// <param name="forceReload">  Force symbol reload from TwinCAT. </param>
        ///
        /// <returns>   The first symbol. </returns>
        /// 
        public TcAdsSymbolInfo GetFirstSymbol(bool forceReload)
        {
            return symbolLoader.GetFirstSymbol(forceReload);
        }

        ///
        /// <summary>   Gets a count of the number of symbols. </summary>
        ///
        /// <param name="forceReload">  Force symbol reload from TwinCAT. </param>
        ///
        /// <returns>   The count of symbols. </returns>
        /// 
        public int GetSymbolCount(bool forceReload)
        {
            return symbolLoader.GetSymbolCount(forceReload);
        }

        ///
        /// <summary>   Gets the symbols that match the symbol search criteria. </summary>
        ///
        /// <param name="forceReload">  Force symbol reload from TwinCAT. </param>
        ///
        /// <returns>   The symbols. </returns>
        /// 
        public TcAdsSymbolInfoCollection GetSymbols(bool forceReload)
        {
            return symbolLoader.GetSymbols(forceReload);
        }

        ///
        /// <summary>   Adss timer for symbol version control. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        /// 
        void timerSymbolControl_Tick(object sender, System.EventArgs e)
        {
            try
            {
                int symbVer;
                // The symbol version is checked only when an address and port are set. The online
                // change check below runs regardless.
                if (!string.IsNullOrEmpty(this.ClientNetId) && this.ClientPortNr != 0)
                {
                    symbVer = this.ReadSymbolVersion();
                    this.CheckSymbolVersion(symbVer);
                }
                int cnt = ReadOnlineChangeCount();
                // -1 means the count could not be read, for example because the PLC is not
                // running. That case is skipped so the stored count is not overwritten.
                if (cnt != -1)
                {
                    if (onlineChangeCount != cnt)
                    {
                        onlineChangeCount = cnt;
                        // A changed count means the PLC code was changed online. Forcing a reload
                        // refreshes the loader's symbol table.
                        GetSymbols(true);
                    }
                }

            }
            catch (System.Exception)
            {
            }
        }


        public TwinCAT.Ads.TcAdsClient TcAdsClient
        {
            get { return adsClient; }
        }

        public string PlcProjectName
        {
            set { plcProjectName = value; }
            get { return plcProjectName; }
        }

        /// <summary>   Connects the PLC objects (symbols and variables). </summary>
        private bool ConnectPlcObjects()
        {
            // An existing loader means the objects are already connected. Returning false prevents
            // a second set of notifications and a duplicate AdsNotification handler.
            if (symbolLoader != null)
                return false;
            // Shared 5000-byte buffer for all device notifications. Each one lives at its own
            // offset inside it.
            adsStreamPlcConnect = new AdsStream(5000);
            binReadPlcConnect = new BinaryReader(adsStreamPlcConnect, System.Text.Encoding.Default);
            // The loader is assigned before the try, so it stays set even if a registration below
            // throws. That keeps later calls from connecting again.
            symbolLoader = adsClient.CreateSymbolInfoLoader();
            
            try
            {
                foreach (TcAdsNotificationItem plcVar in plcNotifications.PlcNotificationItemList)
                {
                    // Items with an empty name are kept in the list but never registered.
                    if (plcVar.Name != null && plcVar.Name != "")
                    {
                        plcVar.Symbol = symbolLoader.FindSymbol(plcVar.Name);
                        if (plcVar.Symbol != null)
                        {
                            // The handler is passed again as user data, matching the cast in
                            // TcPlcClient_AdsNotification. A variable that cannot be registered,
                            // such as one larger than the buffer, is reported and skipped.
                            try
                            {
                                plcVar.NotificationHandle = adsClient.AddDeviceNotification(plcVar.Symbol.IndexGroup, plcVar.Symbol.IndexOffset, adsStreamPlcConnect, 0, plcVar.Symbol.Size, plcVar.TransMode, plcVar.CycleTime, 0, plcVar.ValueChangedEvent);
                            }
                            catch (System.Exception err)
                            {
                                FireError("Unable to connect PLC variable: " + plcVar.Name + " " + err.Message);
                            }
                        }
                        else
                        {
                            FireError("Unable to connect PLC variable: " + plcVar.Name);
                        }
                    }
                }

                // The callback is attached after the registrations. An exception outside a single
                // registration, such as a failed symbol lookup, leaves it unattached until the
                // next disconnect and connect.
                adsClient.AdsNotification += new AdsNotificationEventHandler(TcPlcClient_AdsNotification);
            }
            catch (System.Exception err)
            {
                FireError("Error in ConnectPlcObjects() " + err.Message);
            }
            return true;
        }

        /// <summary>   Disconnects the PLC objects (symbols and variables). </summary>
        /// <param name="systemIsStopped">  true if system is stopped. </param>
        /// <returns>   true if it succeeds, false if it fails. </returns>
        private bool DisconnectPlcObjects(bool systemIsStopped)
        {
            int oldHandle;
            try
            {
                //Inform the user of the disconnected variables:
                if (systemIsStopped)
                {
                    foreach (TcAdsNotificationItem plcVar in plcNotifications.PlcNotificationItemList)
                    {
                        plcVar.PlcObject = null; //Update user controls
                        // This calls each control's handler with a null value so it can show that
                        // it is disconnected. One failing handler jumps to the catch, which skips
                        // the deletes.
                        plcVar.ValueChangedEvent(this, plcVar);
                    }
                }
                //Delete Device Notifications
                foreach (TcAdsNotificationItem plcVar in plcNotifications.PlcNotificationItemList)
                {
                    oldHandle = plcVar.NotificationHandle;
                    // The handle is cleared before deleting, so a failed delete never leaves a
                    // stale handle for DeletePlcDeviceNotification to reuse.
                    plcVar.NotificationHandle = 0;
                    if (oldHandle != 0 && adsClient != null)
                    {
                        adsClient.DeleteDeviceNotification(oldHandle);
                    }
                }

            }
            catch
            {
                // After a failure, all handles are cleared so the next ConnectPlcObjects registers
                // every item fresh.
                foreach (TcAdsNotificationItem plcVar in plcNotifications.PlcNotificationItemList)
                {
                    plcVar.NotificationHandle = 0;
                }
            }
            finally
            {
                if (adsClient != null)
                {
                    // Removing with a new delegate works because delegate equality compares target
                    // and method.
                    adsClient.AdsNotification -= new AdsNotificationEventHandler(TcPlcClient_AdsNotification);
                }
                // Clearing the loader lets the next Run rebuild it through ConnectPlcObjects.
                // Until then, name-based lookups on it fail.
                symbolLoader = null;
            }
            return true;
        }

        /// <summary>   Reads symbol version from PLC. </summary>
        /// <returns>   Symbol version number. </returns>
        private int ReadSymbolVersion()
        {
            // The read result is ignored, so a failed read still returns the first byte of the
            // buffer.
            AdsStream ds = new AdsStream(20);
            try
            {
                adsClient.Read(0xF008, 0x00, ds);
            }
            catch { }
            // Only one byte is kept, so the version always lies in the range 0 to 255.
            return (byte)ds.ReadByte();
        }

        ///
        /// <summary>   Read PLC online change count. </summary>
        /// <returns>   The TwinCAT PLC system Online Change Count. </returns>
        /// 
        private int ReadOnlineChangeCount()
        {
            int val = -1;
            try
            {
                if (this.ClientIsRunning)
                    val = (ushort)this.ReadSymbol(".SYSTEMINFO.ONLINECHANGECOUNT");
            }
            catch { }
            return val;
        }

        ///
        /// <summary>   Read PLC project name. </summary>
        /// <returns>   The TwinCAT PLC project name. </returns>
        /// 
        private string ReadProjectName()
        {
            // Returns an empty string when the PLC is not running or the read fails.
            string val = "";
            try
            {
                if (ClientIsRunning)
                    val = (string)ReadSymbol(".SYSTEMINFO.PROJECTNAME");
            }
            catch { }
            return val;
        }
    }



}
