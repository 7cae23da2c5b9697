// Stand-in for the phone: does what Android and the user do to the app. It creates the application
// the manifest names, runs its OnCreate and starts the launcher activity (Host.Start, which also
// fires the process resume), then reads typed lines, each acting on the host stand-in:
//   screen | tap ID [ROW] | type ID TEXT | pick N | menu ID | back | location LAT LNG |
//   mapclick LAT LNG | photo FILE | push KEY=VALUE... [title=T] [body=B] (_ for a space) | push deleted |
//   token | notifications | open N | wait | quit
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.StandIn;

Phone.Start();
Host.Wait();
Console.WriteLine("ready");

double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    try
    {
        switch (words[0])
        {
            case "screen": Console.Write(Host.Screen()); break;
            case "tap": Host.Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : null); break;
            case "type": Host.Type(words[1], string.Join(' ', words.Skip(2))); break;
            case "pick": Host.Pick(int.Parse(words[1])); break;
            case "menu": Host.Menu(words[1]); break;
            case "back": Host.Back(); break;
            case "location": Host.SetLocation(Number(words[1]), Number(words[2])); break;
            case "mapclick": Host.MapClick(Number(words[1]), Number(words[2])); break;
            case "photo": Host.Photo(words[1]); break;
            case "push" when words.Length == 2 && words[1] == "deleted": Host.DeletedMessages(); break;
            case "push":
                var data = words.Skip(1).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1].Replace('_', ' ') : "");
                data.Remove("title", out var title);
                data.Remove("body", out var body);
                Host.Push(data, title, body);
                break;
            case "token": Host.NewToken(); break;
            case "notifications": Console.Write(Host.Notifications()); break;
            case "open": Host.Open(int.Parse(words[1])); break;
            case "wait": Console.WriteLine(Host.Wait() ? "settled" : "still busy"); break;
            case "quit": return 0;
            default: Console.WriteLine("unknown: " + words[0] + " (screen, tap, type, pick, menu, back, location, mapclick, photo, push, token, notifications, open, wait, quit)"); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
return 0;
