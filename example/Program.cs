namespace VehicleDynamics.AGX.Example
{
    using System;

    /// <summary>
    /// Reads lines from standard input: "Name value" sets that member of the grader, "step N" runs
    /// N frames and prints the readouts, "disable" switches the grader off.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            GraderScene scene = new GraderScene();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length == 2 && words[0] == "step")
                    {
                        for (int frame = int.Parse(words[1]); frame > 0; frame--)
                        {
                            scene.Frame();
                        }

                        Console.WriteLine(scene.Readouts());
                    }
                    else if (words.Length == 1 && words[0] == "disable")
                    {
                        scene.Disable();
                    }
                    else if (words.Length > 0 && (words.Length != 2 || !scene.Set(words[0], words[1])))
                    {
                        Console.WriteLine($"unknown: {line}");
                    }
                }
                catch (FormatException)
                {
                    Console.WriteLine($"bad value: {line}");
                }
            }
        }
    }
}
