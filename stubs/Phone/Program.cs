// The stand-in phone: it does Android's part (creates MainActivity and calls its OnCreate), then
// shows the top page as text after each command and takes the user's commands, one a line, from
// standard input until `quit` or the end of input. See README for the commands.
using System;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var activity = new JalmeRio.Droid.MainActivity();
            activity.Create(new Android.OS.Bundle());
            var screen = new Screen();
            screen.Settle();
            Console.WriteLine(screen.Render());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit") break;
                Console.WriteLine("> " + line);
                string answer;
                try { answer = screen.Execute(line); }
                catch (Exception e) { answer = "error: " + e.Message; }
                if (answer != null) Console.WriteLine(answer);
                screen.Settle();
                Console.WriteLine(screen.Render());
            }
            return 0;
        }
    }
}
