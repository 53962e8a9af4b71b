/*
 * Shows the setup form as a modal dialog and runs the game only when that dialog closes with OK;
 * the game is disposed when Run returns.
 */
using System.Windows.Forms;

namespace Pelleza
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            UniSetup.Form1 form = new UniSetup.Form1();
            if (form.ShowDialog() == DialogResult.OK)
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            }    
        }
    }
}
