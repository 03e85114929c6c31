/*
 * Checks the connection side against the device table that AdsDevice controls. It covers
 * TcSystemState's two run-state labels, a net id that reaches no target followed by a reconnect,
 * symbol access by name and by index group and offset, and the symbol list and stream forms of
 * access. Each test opens a TcAdsPlcServer on port 801 and changes the device directly through
 * AdsDevice. It then asserts what the labels, the server or its PlcClient report.
 */
using System.IO;
using TwinCAT.Ads;
using Xunit;

namespace Privalix.Forms.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void SystemStateShowsRunAndFollowsThePlc()
        {
            Ui.Device();
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            using (TcSystemState state = new TcSystemState())
            {
                state.AdsPlcServer = server;
                // Both labels read RUN right after the server is assigned, with no wait; the later
                // checks wait for each label to catch up with a change.
                Assert.Equal("RUN", Ui.Text(state, "labelTcRunning"));
                Assert.Equal("RUN", Ui.Text(state, "labelPlcRunning"));

                // Stopping only the PLC must turn only labelPlcRunning to STOP while
                // labelTcRunning stays RUN, so the two states are tracked apart.
                AdsDevice.PlcState = AdsState.Stop;
                Assert.True(Ui.Until(() => Ui.Text(state, "labelPlcRunning") == "STOP"));
                Assert.Equal("RUN", Ui.Text(state, "labelTcRunning"));

                AdsDevice.PlcState = AdsState.Run;
                Assert.True(Ui.Until(() => Ui.Text(state, "labelPlcRunning") == "RUN"));

                // The system state drives the other label, labelTcRunning, to STOP and back to
                // RUN.
                AdsDevice.SystemState = AdsState.Stop;
                Assert.True(Ui.Until(() => Ui.Text(state, "labelTcRunning") == "STOP"));
                AdsDevice.SystemState = AdsState.Run;
                Assert.True(Ui.Until(() => Ui.Text(state, "labelTcRunning") == "RUN"));
            }
        }

        [Fact]
        public void NetIdWithNoTargetShowsStop()
        {
            Ui.Device();
            // With this net id the test expects no target, so both labels and PlcIsRunning must
            // read as stopped as soon as the server is assigned.
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, "0.0.0.0.1.1"))
            using (TcSystemState state = new TcSystemState())
            {
                state.AdsPlcServer = server;
                Assert.Equal("STOP", Ui.Text(state, "labelTcRunning"));
                Assert.Equal("STOP", Ui.Text(state, "labelPlcRunning"));
                Assert.False(server.PlcIsRunning);

                // After the net id is emptied and Reconnect is called, both labels are asserted
                // RUN at once, with no wait, so Reconnect is expected to refresh them before it
                // returns.
                server.ClientNetId = "";
                server.Reconnect();
                Assert.Equal("RUN", Ui.Text(state, "labelTcRunning"));
                Assert.Equal("RUN", Ui.Text(state, "labelPlcRunning"));
            }
        }

        [Fact]
        public void ReadAndWriteByNameAndByAddressReachTheDevice()
        {
            Ui.Device();
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcAdsPlcClient plc = server.PlcClient;
                // Each value is written by name and then checked both in the device table and
                // through the client. nCount is an INT, so 1234 comes back as a short.
                plc.WriteSymbol("MAIN.bFlag", (object)true);
                plc.WriteSymbol("MAIN.nCount", (object)1234);
                plc.WriteSymbol("MAIN.fTemp", (object)2.5f);
                plc.WriteSymbol("MAIN.sText", "hello");
                Assert.Equal(true, AdsDevice.GetValue("MAIN.bFlag"));
                Assert.Equal((short)1234, AdsDevice.GetValue("MAIN.nCount"));
                Assert.Equal(2.5f, AdsDevice.GetValue("MAIN.fTemp"));
                Assert.Equal("hello", AdsDevice.GetValue("MAIN.sText"));
                // The lower-case name still reaches MAIN.bFlag, so names are matched without
                // regard to case.
                Assert.Equal(true, plc.ReadSymbol("main.bflag"));
                Assert.Equal((short)1234, plc.ReadSymbol("MAIN.nCount"));
                Assert.Equal(2.5f, plc.ReadSymbol("MAIN.fTemp"));
                Assert.Equal("hello", plc.ReadSymbol("MAIN.sText"));

                // Access by address uses the symbol's IndexGroup and IndexOffset. The two-byte
                // stream is read as an Int16, and -7 written the same way shows up in a read by
                // name.
                TcAdsSymbolInfo count = plc.FindSymbol("MAIN.nCount");
                AdsStream stream = new AdsStream(2);
                plc.Read(count.IndexGroup, count.IndexOffset, ref stream);
                Assert.Equal(1234, new BinaryReader(stream).ReadInt16());
                AdsStream written = new AdsStream(2);
                new BinaryWriter(written).Write((short)-7);
                plc.Write(count.IndexGroup, count.IndexOffset, written);
                Assert.Equal((short)-7, plc.ReadSymbol("MAIN.nCount"));
                TcAdsSymbolInfo text = plc.FindSymbol("MAIN.sText");
                // For a string, ReadAny takes its length, 80 here, in the int array.
                Assert.Equal("hello", plc.ReadAny(text.IndexGroup, text.IndexOffset, typeof(string), new int[] { 80 }));

                // A name with no symbol fails with AdsDatatypeNotSupportedException, for a read
                // and for a write.
                Assert.Throws<AdsDatatypeNotSupportedException>(() => plc.ReadSymbol("MAIN.nothing"));
                Assert.Throws<AdsDatatypeNotSupportedException>(() => plc.WriteSymbol("MAIN.nothing", "1"));

                // Once the PLC stops, reads and writes by name and reads by address all raise
                // AdsErrorException.
                AdsDevice.PlcState = AdsState.Stop;
                Assert.True(Ui.Until(() => !server.PlcIsRunning));
                Assert.Throws<AdsErrorException>(() => plc.ReadSymbol("MAIN.nCount"));
                Assert.Throws<AdsErrorException>(() => plc.WriteSymbol("MAIN.nCount", "1"));
                Assert.Throws<AdsErrorException>(() => plc.Read(count.IndexGroup, count.IndexOffset, ref stream));
            }
        }

        [Fact]
        public void SymbolListsAndStreamsByName()
        {
            Ui.Device();
            // The count of five expected below includes this declared array of three two-byte
            // INTs, six bytes in all.
            AdsDevice.Declare("MAIN.aValues", "ARRAY [1..3] OF INT", AdsDatatypeId.ADST_INT16, 6, "");
            using (TcAdsPlcServer server = new TcAdsPlcServer(801, ""))
            {
                TcAdsPlcClient plc = server.PlcClient;
                Assert.Equal(5, plc.GetSymbolCount(false));
                Assert.Equal(5, plc.GetSymbols(false).Count);
                // The second symbol is reported as MAIN.NCOUNT, in upper case, though the tests
                // spell it MAIN.nCount.
                Assert.Equal("MAIN.NCOUNT", plc.GetFirstSymbol(false).NextSymbol.Name);
                // ReadSymbolInfo ignores case and gives null for a name with no symbol.
                Assert.Equal("a counter", plc.ReadSymbolInfo("main.ncount").Comment);
                Assert.Null(plc.ReadSymbolInfo("MAIN.nothing"));

                // WriteAny and ReadAny move the whole array by name; for an array, ReadAny takes
                // the element count, 3, in the int array.
                plc.WriteAny("MAIN.aValues", new short[] { 4, 5, 6 });
                Assert.Equal(new short[] { 4, 5, 6 }, plc.ReadAny("MAIN.aValues", typeof(short[]), new int[] { 3 }));
                AdsStream stream = new AdsStream(6);
                plc.Read("MAIN.aValues", ref stream);
                // The raw stream holds each INT low byte first, so 4, 5, 6 become 4,0, 5,0, 6,0.
                Assert.Equal(new byte[] { 4, 0, 5, 0, 6, 0 }, stream.ToArray());
                // Only the first byte, 9, is written into the two-byte stream, and the test
                // expects nCount to read 9.
                AdsStream one = new AdsStream(2);
                one.WriteByte(9);
                plc.Write("MAIN.nCount", one);
                Assert.Equal((short)9, AdsDevice.GetValue("MAIN.nCount"));
            }
        }
    }
}
