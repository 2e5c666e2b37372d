/*
 * Checks that the options form and the registry-backed settings agree. The form loads stored
 * values into its controls, OK writes the edited values through RegistryManager.Current, and
 * Cancel writes nothing. The getters supply a default when a value is missing and enforce a
 * minimum refresh time. Both tests share the "server" collection fixture and the same registry
 * key, so the first test restores the login when it ends. Controls are reached by name through
 * Field.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Torretia.DB_ActivityMonitor.Business;
using Xunit;
using static Torretia.DB_ActivityMonitor.Tests.ServerFixture;

namespace Torretia.DB_ActivityMonitor.Tests
{
	[Collection("server")]
	public class SettingsTests
	{
		readonly ServerFixture fixture;

		public SettingsTests(ServerFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void OptionsSaveWhatWasTypedAndCancelSavesNothing()
		{
			// Seeds a known SQL login so the form's initial fields can be asserted.
			fixture.UseLogin("sa", "secret");
			using (var options = new OptionForm())
			{
				options.Show();
				Assert.Equal(fixture.ServerName, Field<TextBox>(options, "txtServerName").Text);
				Assert.True(Field<RadioButton>(options, "rbSqlServer").Checked);
				Assert.Equal("secret", Field<TextBox>(options, "txtPassword").Text);

				Field<TextBox>(options, "txtLoginName").Text = "monitor";
				Field<TextBox>(options, "txtPassword").Text = "watch";
				Field<NumericUpDown>(options, "numRefreshTime").Value = 7000;
				// OK persists the edits, which are read back after the form is disposed.
				Field<Button>(options, "btnOK").PerformClick();
			}
			Assert.Equal("monitor", RegistryManager.Current.GetDatabaseLoginName());
			Assert.Equal("watch", RegistryManager.Current.GetDatabaseLoginPassword());
			Assert.Equal(7000, RegistryManager.Current.GetRefreshTime());
			Assert.False(RegistryManager.Current.GetDatabaseTrustedConnection());

			using (var options = new OptionForm())
			{
				options.Show();
				Field<RadioButton>(options, "rbWindows").Checked = true;
				// Choosing Windows authentication disables password entry.
				Assert.False(Field<TextBox>(options, "txtPassword").Enabled);
				Field<Button>(options, "btnCancel").PerformClick();
			}
			// Still false, because Cancel discarded the radio change.
			Assert.False(RegistryManager.Current.GetDatabaseTrustedConnection());
			// Restores the login so later tests in the collection start from the same state.
			fixture.UseLogin("sa", "secret");
		}

		[Fact]
		public void RegistryGettersApplyDefaultsAndRules()
		{
			RegistryManager settings = RegistryManager.Current;
			// Left open: on Mono, closing it would close the key that RegistryManager holds too.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Sample Labs\DB-ActivityMonitor", true);
			// Deleting the value without throwing if it is absent exposes the default of 5000.
			key.DeleteValue("RefreshTime", false);
			Assert.Equal(5000, settings.GetRefreshTime());
			settings.SetRefreshTime(250);
			// Setting 250 reads back as 1000, so refresh times below 1000 are raised to it.
			Assert.Equal(1000, settings.GetRefreshTime());

			settings.SetDatabaseTrustedConnection(true);
			// The flag is stored as the uppercase string "TRUE" or "FALSE", not as a number.
			Assert.Equal("TRUE", key.GetValue("DatabaseTrustedConnection"));
			Assert.True(settings.GetDatabaseTrustedConnection());
			settings.SetDatabaseTrustedConnection(false);
			Assert.Equal("FALSE", key.GetValue("DatabaseTrustedConnection"));
			Assert.False(settings.GetDatabaseTrustedConnection());
		}
	}
}
