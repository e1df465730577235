// The phone: starts the app at its launcher activity, then reads one command a line from standard
// input and prints the screen after each. "help" lists the commands.
using System;
using Android.StandIn;

class Program
{
    /// <summary>
    /// Printed by "help" and after an unknown command.
    /// </summary>
    const string Help = @"commands (views and menu items by their id name):
  tap ID | hold ID | type ID TEXT | enter ID TEXT | check ID on|off | pull ID
  row LIST N | holdrow LIST N | menu ID | drawer TEXT | back
  button positive|negative|TEXT | item N|TEXT | date YYYY-MM-DD | time HH:MM | number ID N | snackbar
  location LAT LON | deviceid ID | alarm | notification | link URL | screen | help | quit";

    static void Main()
    {
        // Phone.Start is given the app's assembly, found through LoadingActivity, and the first
        // screen is printed before any command.
        Phone.Start(typeof(DaltaRex.LoadingActivity).Assembly);
        Console.WriteLine(Phone.Describe());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Gives at most three words, and the third keeps its spaces. For example, "type name
            // John Smith" gives w[2] = "John Smith".
            string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                continue;
            // rest is everything after the first space, for arguments that may hold spaces. For
            // example, "drawer Time Card" gives "Time Card".
            string a = w.Length > 1 ? w[1] : null, rest = w.Length > 1 ? line.Trim().Split(' ', 2)[1] : null;
            try
            {
                switch (w[0])
                {
                    // quit, help and unknown commands skip the screen print that follows the
                    // switch; every other case breaks to it.
                    case "quit": return;
                    case "help": Console.WriteLine(Help); continue;
                    case "screen": break;
                    case "tap": Phone.Tap(a); break;
                    case "hold": Phone.LongTap(a); break;
                    case "type": Phone.Type(a, w.Length > 2 ? w[2] : ""); break;
                    case "enter": Phone.Type(a, (w.Length > 2 ? w[2] : "") + "\n"); break;
                    // Anything but "on" unchecks. A missing third word throws
                    // IndexOutOfRangeException, which the catch reports.
                    case "check": Phone.Check(a, w[2] == "on"); break;
                    case "pull": Phone.Pull(a); break;
                    case "row": Phone.PickRow(a, int.Parse(w[2])); break;
                    case "holdrow": Phone.LongPickRow(a, int.Parse(w[2])); break;
                    case "menu": Phone.Menu(a); break;
                    case "drawer": Phone.Drawer(rest); break;
                    case "back": Phone.Back(); break;
                    case "button": Phone.DialogButton(rest); break;
                    // "item 2" picks the third item by index; anything that is not a number picks
                    // by text.
                    case "item": if (int.TryParse(rest, out int n)) Phone.DialogItem(n); else Phone.DialogItem(rest); break;
                    case "date": var d = DateTime.Parse(a); Phone.DialogDate(d.Year, d.Month, d.Day); break;
                    case "time": var t = TimeSpan.Parse(a); Phone.DialogTime(t.Hours, t.Minutes); break;
                    case "number": Phone.DialogNumber(a, int.Parse(w[2])); break;
                    case "snackbar": Phone.SnackbarAction(); break;
                    case "location": Phone.SetLocation(double.Parse(a), double.Parse(w[2])); break;
                    case "deviceid": Phone.SetDeviceId(a); break;
                    case "alarm": Phone.FireAlarm(); break;
                    case "notification": Phone.TapNotification(); break;
                    case "link": Phone.OpenLink(a); break;
                    default: Console.WriteLine("unknown command; " + Help); continue;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
            Console.WriteLine(Phone.Describe());
        }
    }
}
