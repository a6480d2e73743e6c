/*
 * Unit tests for the runtime helpers. They cover ParseAssistant parsing and try-parsing,
 * Randomizer and LockedRandomizer ranges, ManagedThread and ManagedMonitor, CallbackState, and
 * dynamic values on an args object. They also cover StringAssistant.SubArray, the Log facade with
 * text and console providers, and TimeoutTimer. Several tests swap process-wide state (current
 * culture, Log.Provider, Console.Out) and restore it in finally blocks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace VALMEBEX.Tests
{
	public class RuntimeTests
	{
		[Fact]
		public void ParseAssistantParsesInvariantAndRejectsEmptyInput()
		{
			var saved = CultureInfo.CurrentCulture;
			// Under de-DE the comma is the decimal separator, yet "1,000" is expected to parse as
			// 1000 and "1.5" as 1.5, so parsing must not follow the current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(1000, ParseAssistant.ParseInteger("1,000"));
				Assert.Equal(1.5, ParseAssistant.ParseDouble("1.5"));
				Assert.Equal(2.5m, ParseAssistant.ParseDecimal(" 2.5 "));
				Assert.Equal(-0.5f, ParseAssistant.ParseFloat("-0.5"));
			}
			finally
			{
				CultureInfo.CurrentCulture = saved;
			}
			Assert.Equal((byte)255, ParseAssistant.ParseByte("255"));
			Assert.Equal((short)-3, ParseAssistant.ParseShort("-3"));
			Assert.Equal(1000000000000L, ParseAssistant.ParseLong("1000000000000"));
			Assert.True(ParseAssistant.ParseBoolean(" TRUE "));
			var guid = Guid.NewGuid();
			Assert.Equal(guid, ParseAssistant.ParseGuid(guid.ToString("N")));

			// An empty string throws a plain Exception with this message, and a null Guid string
			// also throws.
			Assert.Equal("String is empty.", Assert.Throws<Exception>(() => ParseAssistant.ParseInteger("")).Message);
			Assert.Throws<Exception>(() => ParseAssistant.ParseGuid(null));
			// 256 does not fit a byte, so OverflowException is thrown; "1" is not taken as a
			// boolean.
			Assert.Throws<OverflowException>(() => ParseAssistant.ParseByte("256"));
			Assert.Throws<FormatException>(() => ParseAssistant.ParseBoolean("1"));
		}

		[Fact]
		public void ParseAssistantTryParseGivesFalseAndDefaults()
		{
			int i;
			// The TryParse forms return false instead of throwing on empty, null, out-of-range or
			// bad text.
			Assert.False(ParseAssistant.TryParseInteger("", out i));
			Assert.True(ParseAssistant.TryParseInteger("1,000", out i));
			Assert.Equal(1000, i);
			byte b;
			Assert.False(ParseAssistant.TryParseByte("256", out b));
			short s;
			Assert.True(ParseAssistant.TryParseShort("7", out s));
			long l;
			Assert.False(ParseAssistant.TryParseLong(null, out l));
			float f;
			Assert.True(ParseAssistant.TryParseFloat("0.25", out f));
			Assert.Equal(0.25f, f);
			double d;
			Assert.False(ParseAssistant.TryParseDouble("x", out d));
			decimal m;
			Assert.True(ParseAssistant.TryParseDecimal("3.75", out m));
			Assert.Equal(3.75m, m);
			bool flag;
			Assert.False(ParseAssistant.TryParseBoolean("", out flag));
			Assert.True(ParseAssistant.TryParseBoolean("false", out flag));
			Guid g;
			Assert.False(ParseAssistant.TryParseGuid("not a guid", out g));
			// On failure the out Guid is left as Guid.Empty.
			Assert.Equal(Guid.Empty, g);
			Assert.True(ParseAssistant.TryParseGuid("{00000000-0000-0000-0000-000000000001}", out g));
		}

		[Fact]
		public void RandomizersStayInRange()
		{
			var random = new Randomizer();
			for (int i = 0; i < 200; i++)
			{
				// Upper bounds are exclusive: Next(5) gives 0 to 4 and Next(-3, 3) gives -3 to 2,
				// checked over 200 draws.
				Assert.InRange(random.Next(5), 0, 4);
				Assert.InRange(random.Next(-3, 3), -3, 2);
				Assert.InRange(LockedRandomizer.Next(10, 12), 10, 11);
				Assert.InRange(LockedRandomizer.NextDouble(), 0.0, 0.9999999999);
				Assert.InRange(LockedRandomizer.NextLong(), 0L, long.MaxValue);
			}
			var text = random.RandomString(64) + LockedRandomizer.RandomString(64);
			Assert.Equal(128, text.Length);
			Assert.Matches("^[a-z0-9]+$", text);
			// Random strings use only lowercase letters and digits, and a length of 0 gives an
			// empty string.
			Assert.Equal("", random.RandomString(0));
			var bytes = new byte[64];
			LockedRandomizer.NextBytes(bytes);
			Assert.Contains(bytes, x => x != 0);
		}

		[Fact]
		public void ManagedThreadRunsOnItsOwnThreadOrOnThePool()
		{
			using (var done = new CountdownEvent(2))
			{
				string ownId = null, pooledId = null;
				var own = new ManagedThread(t => { ownId = (string)t.State; done.Signal(); });
				own.State = "own";
				own.IsBackground = true;
				// The second argument true runs the work on the pool; IsBackground then stays true
				// even when set to false.
				var pooled = new ManagedThread(t => { pooledId = ManagedThread.CurrentThreadId(); done.Signal(); }, true);
				Assert.True(pooled.IsBackground);
				pooled.IsBackground = false;
				Assert.True(pooled.IsBackground);
				own.Start();
				pooled.Start();
				Assert.True(done.Wait(5000));
				Assert.Equal("own", ownId);
				Assert.NotEqual(ManagedThread.CurrentThreadId(), pooledId);
			}
		}

		[Fact]
		public void ManagedMonitorWakesAWaiterAndCallbackStateRuns()
		{
			var gate = new object();
			bool woken = false;
			var state = new CallbackState(s =>
			{
				lock (gate)
				{
					woken = (string)s == "go";
					ManagedMonitor.PulseAll(gate);
				}
			}, "go");
			// The callback needs gate, so it can only pulse after Wait gives up the lock; taking
			// the lock before Start keeps the pulse from coming before the wait.
			lock (gate)
			{
				new ManagedThread(t => state.Execute(), true).Start();
				ManagedMonitor.Wait(gate);
			}
			Assert.True(woken);
			// A CallbackState with no callback is expected to do nothing when executed.
			new CallbackState(null, null).Execute();
		}

		[Fact]
		public void DynamicValuesAreSetReadAndUnset()
		{
			var args = new UdpReceiveArgs(null);
			Assert.Null(args.GetDynamicValue("k"));
			args.SetDynamicValue("k", 1);
			// A second Set replaces the value; Unset returns true once and false when the key is
			// already gone.
			args.SetDynamicValue("k", 2);
			Assert.Equal(2, args.GetDynamicValue("k"));
			Assert.True(args.UnsetDynamicValue("k"));
			Assert.False(args.UnsetDynamicValue("k"));
			// Setting DynamicProperties to null leaves an empty collection rather than null.
			args.DynamicProperties = null;
			Assert.Empty(args.DynamicProperties);
		}

		[Fact]
		public void StringAssistantSubArrayTakesARange()
		{
			var array = new[] { "a", "b", "c" };
			Assert.Equal(new[] { "b", "c" }, StringAssistant.SubArray(array, 1));
			Assert.Equal(new[] { "b" }, StringAssistant.SubArray(array, 1, 1));
			Assert.Empty(StringAssistant.SubArray(array, 3));
			// A start of 2 with a count of 2 runs past the third element and throws
			// IndexOutOfRangeException.
			Assert.Throws<IndexOutOfRangeException>(() => StringAssistant.SubArray(array, 2, 2));
		}

		[Fact]
		public void LogFiltersByLevelAndPrefixesLines()
		{
			// The provider gathers lines in Text, separated by \n; at Info, Debug calls leave
			// nothing.
			var text = new TextLogProvider(LogLevel.Info);
			Log.Provider = text;
			try
			{
				Assert.False(Log.IsDebugEnabled);
				Assert.True(Log.IsInfoEnabled && Log.IsFatalEnabled);
				Log.Debug("hidden");
				Log.DebugFormat("hidden {0}", "too");
				Log.Info("shown");
				Log.WarnFormat("{0}-{1}", "a", "b");
				Log.Error("failed", new Exception("inner"));
				Log.WriteLine("plain {0}", "line");
				var lines = text.Text.Split('\n');
				// A prefix is the level padded to five characters, a space, a yyyy/MM/dd-HH:mm:ss
				// timestamp and a space, then the message.
				Assert.Matches(@"^INFO  \d{4}/\d{2}/\d{2}-\d{2}:\d{2}:\d{2} shown$", lines[0]);
				Assert.EndsWith(" a-b", lines[1]);
				Assert.StartsWith("WARN ", lines[1]);
				Assert.StartsWith("ERROR", lines[2]);
				// An exception passed to Error is written on the line after the message; WriteLine
				// writes with no prefix.
				Assert.Equal("System.Exception: inner", lines[3]);
				Assert.Equal("plain line", lines[4]);
				Assert.DoesNotContain("hidden", text.Text);

				Assert.Equal("FATAL", LogProvider.GetPrefixLevel(LogLevel.Fatal));
				Assert.Equal("?????", LogProvider.GetPrefixLevel((LogLevel)42));
				// An unknown level gives "?????", and the year is zero-padded to four digits.
				Assert.Equal("0987/03/07-09:05:02", LogProvider.GetPrefixTimestamp(new DateTime(987, 3, 7, 9, 5, 2)));
				var before = LogProvider.GetPrefixTimestamp(DateTime.UtcNow.AddSeconds(-1));
				var prefix = LogProvider.GetPrefix(LogLevel.Debug, true).Substring(6);
				// Substring(6) skips the level and space; every field is fixed width and
				// zero-padded, so ordinal order is time order.
				Assert.InRange(string.CompareOrdinal(prefix, before), 0, int.MaxValue);
				Assert.Equal("DEBUG", LogProvider.GetPrefix(LogLevel.Debug, false));
				// A TextLogProvider made with no level lets Warn through but not Info.
				Assert.True(new TextLogProvider().IsWarnEnabled && !new TextLogProvider().IsInfoEnabled);

				Log.Provider = null;
				// Assigning null installs a NullLogProvider, whose checks report Debug as enabled.
				Assert.IsType<NullLogProvider>(Log.Provider);
				Assert.True(Log.IsDebugEnabled);
				Log.Fatal("dropped");
			}
			finally
			{
				// Reset so later tests do not log into this provider.
				Log.Provider = null;
			}
		}

		[Fact]
		public void ConsoleLogProviderWritesEnabledLevels()
		{
			var saved = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// A default ConsoleLogProvider skips Info but writes Fatal; the coloured Fatal
				// line still matches as plain text.
				var console = new ConsoleLogProvider();
				console.Info("hidden");
				console.Fatal("shown");
				console.Colorize = false;
				console.Warn("plain");
			}
			finally
			{
				Console.SetOut(saved);
			}
			var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(2, lines.Length);
			Assert.Matches("^FATAL .* shown$", lines[0]);
			Assert.Matches("^WARN  .* plain$", lines[1]);
		}

		[Fact]
		public void TimeoutTimerFiresOnceUnlessStoppedFirst()
		{
			var timer = new TimeoutTimer();
			int fired = 0;
			object seen = null;
			using (var firedEvent = new ManualResetEventSlim())
			{
				// The callback gets the state passed to Start; once it has run, Stop returns
				// false.
				timer.Start(50, s => { Interlocked.Increment(ref fired); seen = s; firedEvent.Set(); }, "state");
				Assert.True(firedEvent.Wait(5000));
				Assert.Equal("state", seen);
				Assert.False(timer.Stop());
				Assert.Equal(1, fired);

				// Stopped long before its minute is up, Stop returns true once and false after
				// that, and this callback never runs.
				timer.Start(60000, s => Interlocked.Increment(ref fired), null);
				Assert.True(timer.Stop());
				Assert.False(timer.Stop());

				firedEvent.Reset();
				// A zero timeout still fires on a pool thread; fired reaching only 2 shows the
				// stopped start did not fire.
				timer.Start(0, s => { Interlocked.Increment(ref fired); firedEvent.Set(); }, null);
				Assert.True(firedEvent.Wait(5000));
				Assert.Equal(2, fired);
			}
		}
	}
}
