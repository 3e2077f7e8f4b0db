/*
 * Tests reach Form1's private controls and its private GetSecurityObject through reflection,
 * setting control values and checking the status bar, label and returned object. The
 * DirectoryEntry objects involved resolve their paths against IIsNodes.txt beside the test
 * program.
 */
using System;
using System.DirectoryServices;
using System.Reflection;
using System.Windows.Forms;
using Samples;
using WebIPSetting;
using Xunit;

namespace WebIPSetting.Tests
{
	// The form is built as the program builds it but never shown: Load, Query and Update reach a
	// MessageBox, which would block the run.
	public class Form1Tests
	{
		static T Field<T> ( Form1 form, string name )
		{
			// A misspelt field name makes GetField return null, so the test fails with a
			// NullReferenceException rather than an assertion.
			return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static IIsIPSecurity GetSecurityObject ( Form1 form, string path )
		{
			MethodInfo method = typeof(Form1).GetMethod("GetSecurityObject", BindingFlags.NonPublic | BindingFlags.Instance);
			try
			{
				return (IIsIPSecurity)method.Invoke(form, new object[]{path});
			}
			catch (TargetInvocationException e)
			{
				// Rethrowing the inner exception lets Assert.Throws see the ArgumentException
				// itself instead of the reflection wrapper.
				throw e.InnerException;
			}
		}

		[Theory]
		[InlineData("http://localhost/QuickStart/", "IIS://localhost/w3svc/1/root/quickstart")]
		[InlineData("abc", "Invalid URL")]
		public void TypingAUrlShowsItsAdsiPath ( string url, string adsiPath )
		{
			using (Form1 form = new Form1())
			{
				Field<TextBox>(form, "urlBox").Text = url;
				// Only the text is set, so this passes only if the form updates the status bar as
				// the text changes.
				Assert.Equal(adsiPath, Field<StatusBar>(form, "statusBar").Text);
			}
		}

		[Fact]
		public void GrantAllAndDenyAllLabelAndEmptyTheBox ( )
		{
			using (Form1 form = new Form1())
			{
				TextBox ipBox = Field<TextBox>(form, "ipBox");
				Label ipLabel = Field<Label>(form, "ipLabel");

				// The box is filled first so that the next assertion can show that checking the
				// button empties it.
				ipBox.Text = "10.0.0.1,255.255.255.255";
				Field<RadioButton>(form, "grantAll").Checked = true;
				Assert.Equal("Denied IP Addresses", ipLabel.Text);
				Assert.Equal("", ipBox.Text);

				ipBox.Text = "10.0.0.1,255.255.255.255";
				Field<RadioButton>(form, "denyAll").Checked = true;
				Assert.Equal("Granted IP Addresses", ipLabel.Text);
				Assert.Equal("", ipBox.Text);
			}
		}

		[Fact]
		public void SecurityObjectOnlyForWebDirectories ( )
		{
			using (Form1 form = new Form1())
			{
				Assert.Throws<ArgumentException>(() => GetSecurityObject(form, "IIS://localhost/msftpsvc/1/root"));
				Assert.NotNull(GetSecurityObject(form, "IIS://localhost/w3svc/1/root"));
			}

			// Disposing the wrapper releases the entry it was handed.
			DirectoryEntry entry = new DirectoryEntry("IIS://localhost/w3svc/1/root");
			bool released = false;
			// Component raises Disposed when it is disposed, so the flag records that the wrapper
			// disposed this entry.
			entry.Disposed += delegate { released = true; };
			new IIsIPSecurity(entry).Dispose();
			Assert.True(released);
		}
	}
}
