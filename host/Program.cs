// Starts the game and reads the player's commands, one a line, until the input ends.
using System;

public static class Program {
  public static void Main() {
    Player.Boot();
    Console.WriteLine(Player.Help);
    Console.WriteLine(Player.Legend);
    Console.Write(Player.Screen());
    string line;
    while((line = Console.ReadLine()) != null) {
      Console.WriteLine("> " + line);
      Console.Write(Player.Do(line));
    }
  }
}
