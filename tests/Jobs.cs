using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A session at the host: "> COMMAND" is typed, "+DAYS FILE TEXT" writes a file, "- FILE" deletes one,
// "$ NAME VALUE" sets a stand-in setting. Other lines must hold: TEXT is on the screen, "!TEXT" is
// not; "@FILE TEXT" a FILE (* for any name) holds TEXT, "@!FILE TEXT" none does.
public class Jobs
{
	public static TheoryData<string> All => new(Directory.GetFiles("jobs").Select(Path.GetFileName));

	[Theory, MemberData(nameof(All))]
	public void Job(string name)
	{
		string data = Directory.CreateTempSubdirectory().FullName + "/", screen = "";
		bool running = false;
		foreach (string line in File.ReadLines("jobs/" + name).Select(l => l.Replace("\\n", "\n")))
		{
			string[] word = line.Split(' ', 3);
			string file = data + word[0].TrimStart('@', '!'), text = line[(line.IndexOf(' ') + 1)..];
			switch (line[0])
			{
				case '>':
					screen = (running ? "" : Host.Start(data)) + Host.Do(text);
					running = text != "quit";
					break;
				case '+':
					Directory.CreateDirectory(Path.GetDirectoryName(file = data + word[1]));
					File.WriteAllText(file, int.TryParse(word.ElementAtOrDefault(2), out int bytes) ? new string('x', bytes) : word.ElementAtOrDefault(2));
					File.SetLastWriteTime(file, DateTime.Now.AddDays(-int.Parse("0" + word[0][1..])));
					break;
				case '-' when line[1] == ' ': File.Delete(data + word[1]); break;
				case '$': Environment.SetEnvironmentVariable(word[1], word.ElementAtOrDefault(2)); break;
				default:
					bool holds = line[0] == '@'
						? Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(file)).Any(f => File.ReadAllText(f).Contains(word.Length > 1 ? text : ""))
						: screen.Contains(line.TrimStart('!'));
					Assert.True(holds != (line.TrimStart('@')[0] == '!'), line + "\n" + screen);
					break;
			}
		}
	}
}
