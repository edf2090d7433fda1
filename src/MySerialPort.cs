using System;
using System.IO.Ports;
using System.Text;

namespace UpgradeWizard
{
    /// <summary>
    /// The serial port of the unit's console. Bytes are decoded one to one (Latin-1), so the 0xff
    /// padding of the unit's replies reads as '\xff', and each send is echoed to the console.
    /// </summary>
    public class MySerialPort : SerialPort
    {
        public MySerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
            Encoding = Encoding.GetEncoding(28591);
            // ReadByte and ReadLine give up after this long instead of blocking forever.
            ReadTimeout = 1000;
        }

        public void MyWriteLine(string text)
        {
            Console.WriteLine(">> " + text);
            WriteLine(text);
        }

        public void MyWrite(string text)
        {
            Console.WriteLine(">> " + text);
            Write(text);
        }
    }
}
