// Stand-in for the office suite (the host) that starts BelnoRa: it writes the command given on its
// command line into the shared-memory block SNSMappedFile, adds its own window handle (-H:) and an
// application id (-T:) when they are missing, starts BelnoRa.exe from its own folder, and keeps the
// block and its window alive until BelnoRa exits.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Windows.Forms;

namespace BelnoRaHost
{
    public static class Program
    {
        private const int BlockSize = 2048;

        [STAThread]
        public static int Main(string[] args)
        {
            string command = string.Join(" ", args);
            using (Form window = new Form { Text = "BelnoRa host example: " + command, Width = 640, Height = 200 })
            {
                if (!command.Contains("-H:"))
                    command += " -H:" + window.Handle.ToInt32();
                if (!command.Contains("-T:"))
                    command += " -T:1";

                // The unused rest of the block is the byte 0xFE, which BelnoRa trims as U+FEFE.
                byte[] block = new byte[BlockSize];
                for (int i = 0; i < block.Length; i++)
                    block[i] = 0xFE;
                byte[] text = Encoding.Unicode.GetBytes(command.Trim());
                Array.Copy(text, block, Math.Min(text.Length, BlockSize));

                using (MemoryMappedFile mmf = MemoryMappedFile.CreateNew("SNSMappedFile", BlockSize))
                {
                    using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                        stream.Write(block, 0, block.Length);

                    Process belnora = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelnoRa.exe"));
                    belnora.EnableRaisingEvents = true;
                    belnora.Exited += delegate { window.BeginInvoke((Action)window.Close); };
                    window.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Sent to BelnoRa: " + command.Trim() });
                    Application.Run(window);
                    return belnora.HasExited ? belnora.ExitCode : 0;
                }
            }
        }
    }
}
