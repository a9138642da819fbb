/*
 * Checks that Configuration keeps values per module and key and marks itself dirty on SetValue. A
 * loaded copy reads back the saved values, starts clean and returns an empty string for an unknown
 * key.
 */
using System.IO;
using Garnovia.Components;
using Xunit;

public class ConfigurationTests
{
	[Fact]
	public void ValuesPerModuleSurviveSaveAndLoad()
	{
		Configuration config = new Configuration();
		config.SetValue("skifteplan", "LogLevel", "3");
		config.SetValue("annen", "LogLevel", "5");
		Assert.True(config.IsDirty);

		string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		config.Save(file);
		Configuration loaded = new Configuration();
		loaded.Load(file);

		Assert.False(loaded.IsDirty);
		Assert.Equal("3", loaded.GetValue("skifteplan", "LogLevel"));
		Assert.Equal("5", loaded.GetValue("annen", "LogLevel"));
		Assert.Equal("", loaded.GetValue("skifteplan", "Ukjent"));
	}
}
