/*
 * Tests a Log at level 3. Lines of level 1 to 3 go into the file and level 4 does not. The
 * critical and warning handlers see only levels 1 and 2, and their return value becomes
 * WriteLine's result, while OnLog sees every line. The file lies in a new random folder under the
 * temp path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garnovia.Components;
using Xunit;

public class LogTests
{
	[Fact]
	public void WritesLinesWithinItsLevelAndRaisesEvents()
	{
		string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "logg.txt");
		Log log = new Log(file, 3);
		List<string> critical = new List<string>(), warnings = new List<string>(), all = new List<string>();
		log.OnCriticalError += (module, message) => { critical.Add(message); return true; };
		log.OnWarning += (module, message) => { warnings.Add(message); return false; };
		log.OnLog += (time, level, module, message) => all.Add(level + " " + module + " " + message);

		Assert.True(log.WriteLine(1, "modul", "kritisk"));
		Assert.False(log.WriteLine(2, "modul", "advarsel"));
		log.WriteLine(3, "modul", "info");
		log.WriteLine(4, "modul", "detalj");

		string text = File.ReadAllText(file);
		Assert.Contains("kritisk", text);
		Assert.Contains("info", text);
		Assert.DoesNotContain("detalj", text);
		Assert.Equal(new[] { "kritisk" }, critical);
		Assert.Equal(new[] { "advarsel" }, warnings);
		Assert.Equal(new[] { "1 modul kritisk", "2 modul advarsel", "3 modul info", "4 modul detalj" }, all);
	}
}
