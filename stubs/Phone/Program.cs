// Stand-in for the phone: starts the app on PhoneHost and feeds it the gestures typed on standard
// input, one a line, printing the screen after each. End of input closes the app.
using System;
using Microsoft.Phone;

namespace Phone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string camera = null, frontCamera = null, storage = "phone", output = ".";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--camera": camera = args[i + 1]; break;
                    case "--front-camera": frontCamera = args[i + 1]; break;
                    case "--storage": storage = args[i + 1]; break;
                    case "--out": output = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); Environment.Exit(2); break;
                }
            }

            var phone = new PhoneHost(camera, frontCamera, storage, output);
            Console.Write(phone.Start(() => new CameraShow.App()));
            string line;
            while (!phone.IsClosed && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Console.Write(phone.Do(line));
            }
            phone.Close();
            Console.Write(phone.Screen());
            // The pages' frame threads are the app's own; leaving the app ends them with the process.
            Environment.Exit(0);
        }
    }
}
