using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each file in jobs/ is a session at the host, as a user types it. "> COMMAND" goes to the host
// (started at the first one, and again after quit); each other line must then hold: TEXT is on the
// screen ("\n" joins lines), "!TEXT" is not, "@FILE TEXT" some FILE (* matches any name) holds
// TEXT, "@!FILE TEXT" none does. "+DAYS FILE TEXT" writes FILE, dated DAYS ago (a number for TEXT
// writes that many bytes), "- FILE" deletes it, "$ NAME VALUE" sets a stand-in setting.
public class Jobs
{
    public static TheoryData<string> Sessions => new(Directory.GetFiles("jobs").Select(Path.GetFileName));

    [Theory, MemberData(nameof(Sessions))]
    public void Session(string job)
    {
        string data = Directory.CreateTempSubdirectory().FullName + "/", screen = null;
        bool running = false;
        foreach (string line in File.ReadLines("jobs/" + job).Select(l => l.Replace("\\n", "\n")))
        {
            string[] word = line.Split(' ', 3);
            string file = data + word.ElementAtOrDefault(1), text = word.ElementAtOrDefault(2) ?? "";
            switch (line[0])
            {
                case '>':
                    screen = (running ? "" : Host.Start(data)) + Host.Do(line[2..]);
                    running = line != "> quit";
                    break;
                case '+':
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, int.TryParse(text, out int bytes) ? new string('x', bytes) : text);
                    File.SetLastWriteTime(file, DateTime.Now.AddDays(-int.Parse("0" + word[0][1..])));
                    break;
                case '-' when line[1] == ' ': File.Delete(file); break;
                case '$': Environment.SetEnvironmentVariable(word[1], word.ElementAtOrDefault(2)); break;
                case '@':
                    file = data + line.Split(' ', 2)[0].TrimStart('@', '!');
                    text = line.Split(' ', 2).ElementAtOrDefault(1) ?? "";
                    var found = Directory.Exists(Path.GetDirectoryName(file)) ? Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(file)) : [];
                    Assert.True(found.Any(f => File.ReadAllText(f).Contains(text)) != line.StartsWith("@!"), line + " after\n" + screen);
                    break;
                default:
                    Assert.True(screen.Contains(line.TrimStart('!')) != line.StartsWith('!'), line + " in\n" + screen);
                    break;
            }
        }
    }
}
