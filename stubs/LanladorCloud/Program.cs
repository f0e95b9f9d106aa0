/*
 * Stand-in for the Lanlador Cloud client, which can't be had here: a plain window titled
 * "Lanlador Cloud". The installer embeds it as the resource "launcher".
 */
using System;
using System.Windows.Forms;

internal static class Client
{
    [STAThread]
    private static void Main()
    {
        Application.Run(new Form { Text = "Lanlador Cloud" });
    }
}
