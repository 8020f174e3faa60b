// Stand-in for the quiz player's console: options, the server's log, operator commands from standard input.
using VirtualBuzzer.Stubs;

var options = new QuizServerOptions();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    var value = args[i + 1];
    switch (args[i])
    {
        case "--pin": options.Pin = value; break;
        case "--port": options.Port = int.Parse(value); break;
        case "--slots": options.Slots = int.Parse(value); break;
        case "--tickets": options.Tickets = value.Split(','); break;
        case "--groups": options.Groups = value.Split(','); break;
        case "--branding": options.Branding = value; break;
        case "--files": options.Files = value; break;
        case "--announce": options.Announce = value; break;
        default:
            Console.Error.WriteLine("options: --pin --port --slots --tickets A,B --groups X,Y --branding FILE --files DIR --announce ADDR[:PORT]");
            return 1;
    }
}
using var server = new QuizServer(options);
server.Logged += Console.WriteLine;
server.Start();
Console.WriteLine($"quiz server {server.Url} pin {options.Pin}");
string line;
while ((line = Console.ReadLine()) != null)
{
    server.Command(line);
}
await Task.Delay(Timeout.Infinite);
return 0;
