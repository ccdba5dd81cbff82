/*
 * Opens the scanner on the serial port named by the first argument, printing each read line and
 * error, then sends typed command names until an empty line or end of input.
 */
using SerialReader;
using StandardHelper.Enum;
using System;

var scanner = new DatalogicMagellan27(args[0], 9600, Parity.None, 8, StopBits.One, Handshake.None);
scanner.OnReadNewLine += (sender, line) => Console.WriteLine("Read: " + line);
scanner.OnError += (sender, ex) => Console.WriteLine("Error: " + ex.Message);
if (!scanner.Open())
{
    Console.WriteLine("Cannot open " + args[0]);
    return 1;
}

string input;
while (!string.IsNullOrEmpty(input = Console.ReadLine()))
{
    // Requiring ToString to match the input turns away numeric text that names a member, and only
    // members ordered after Read get sent.
    if (Enum.TryParse(input, out CommandToSend command) && command.ToString() == input && command > CommandToSend.Read)
    {
        scanner.SendCommand(command);
    }
    else
    {
        Console.WriteLine("Unknown");
    }
}

scanner.Close();
return 0;
