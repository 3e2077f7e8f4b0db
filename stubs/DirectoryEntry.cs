// Stand-in for IIS's ADSI provider, which serves IIS:// paths only on a machine with IIS.
// It is built in place of System.DirectoryServices where the OS is not Windows. Its nodes and
// their schema classes come from IIsNodes.txt beside the program, one node a line (path and
// schema class); what SetInfo stores lasts for as long as the program runs.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
	public class DirectoryEntry : System.ComponentModel.Component
	{
		static Hashtable stored = new Hashtable();

		string path;
		IPSecurity staged;

		public DirectoryEntry ( string Path )
		{
			path = Path;
		}

		public static bool Exists ( string Path )
		{
			return FindSchemaClass(Path) != null;
		}

		public string SchemaClassName
		{
			get
			{
				string schemaClass = FindSchemaClass(path);
				if ( schemaClass == null )
					throw new COMException("There is no IIS node at " + path);
				return schemaClass;
			}
		}

		public object Invoke ( string methodName, params object[] args )
		{
			if ( !Exists(path) )
				throw new COMException("There is no IIS node at " + path);
			string key = Key(path);
			if ( methodName == "GetEx" && args.Length == 1 && "IPSecurity".Equals(args[0]) )
			{
				IPSecurity value = (IPSecurity)stored[key];
				return value == null ? new IPSecurity() : value.Copy();
			}
			if ( methodName == "Put" && args.Length == 2 && "IPSecurity".Equals(args[0]) )
			{
				staged = (IPSecurity)args[1];
				return null;
			}
			if ( methodName == "SetInfo" )
			{
				if ( staged != null )
					stored[key] = staged.Copy();
				staged = null;
				return null;
			}
			throw new NotSupportedException("The IIS stand-in does not serve " + methodName);
		}

		static string Key ( string Path )
		{
			return Path.TrimEnd('/').ToLower();
		}

		static string FindSchemaClass ( string Path )
		{
			string file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IIsNodes.txt");
			foreach ( string line in File.ReadAllLines(file) )
			{
				string[] fields = line.Split(new char[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
				if ( fields.Length == 2 && Key(fields[0]) == Key(Path) )
					return fields[1];
			}
			return null;
		}
	}
}
