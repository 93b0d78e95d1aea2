// Starts the game's part for the mod folder given (the current folder by default) and runs the
// commands read from standard input, one a line.
var game = new Game(args.Length > 0 ? args[0] : ".");
string line;
while ((line = System.Console.ReadLine()) != null)
    game.Execute(line);
