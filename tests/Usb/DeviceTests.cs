using System;
using System.Linq;
using System.Text;
using USB;
using Xunit;

namespace Tests.Usb
{
    public class DeviceTests
    {
        private static readonly byte[] Command = Encoding.ASCII.GetBytes("~S,STATUS\r\n");
        private static readonly byte[] Reply = Encoding.ASCII.GetBytes("READY");

        /// <summary>
        /// Through IUsbDevice: the open handle outlives a garbage collection, the reply waits at the
        /// printer, the command arrives there, a read with nothing sent gives null, a device that
        /// refuses writes fails the write, and a path that does not exist does not open.
        /// </summary>
        private static void AssertSendsACommandAndReadsTheReply(Func<string, IUsbDevice> createDevice)
        {
            using (var printer = new PseudoTerminal())
            {
                IUsbDevice device = createDevice(printer.SlavePath);
                Assert.True(device.Open());
                GC.Collect();
                GC.WaitForPendingFinalizers();
                printer.Send(Reply);

                Assert.Equal(Reply, device.WriteAndRead(Command, 1000));
                Assert.Equal(Command, printer.Receive(Command.Length));
                Assert.Null(device.Read(100));
                device.Close();
            }
            Assert.False(createDevice("/dev/full").Write(Command, 1000));
            Assert.False(createDevice("/dev/no-such-printer").Open());
        }

        [Fact]
        public void SimpleUsbDeviceSendsACommandAndReadsTheReply()
        {
            AssertSendsACommandAndReadsTheReply(path => new SimpleUsbDevice(path));
        }

        [Fact]
        public void UsbDeviceCppSendsACommandAndReadsTheReply()
        {
            AssertSendsACommandAndReadsTheReply(path => new UsbDevice_CPP(path));
        }

        [Fact]
        public void PtPrintUsbDeviceSendsThroughTheLibraryByPath()
        {
            using (var printer = new PseudoTerminal())
            {
                var device = new PtPrintUsbDevice(printer.SlavePath);
                Assert.True(device.Write(Command));
                Assert.Equal(Command, printer.Receive(Command.Length));

                printer.Send(Reply);
                byte[] answer = device.WriteAndRead(Command);
                // The reply fills the start of the 100 bytes the device hands the library.
                Assert.Equal(100, answer.Length);
                Assert.Equal(Reply, answer.Take(Reply.Length));
                Assert.Equal(Command, printer.Receive(Command.Length));

                Assert.Null(device.Read(100));
            }
            Assert.False(new PtPrintUsbDevice("/dev/no-such-printer").Write(Command));
        }
    }
}
