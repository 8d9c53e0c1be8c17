using System;

// The start: does the host player's part (scene, frame loop, input, screen as text).
public static class Program {
    public static int Main(string[] args) {
        Console.WriteLine("solar-system explorer: the scene is not built yet");
        return 0;
    }
}
