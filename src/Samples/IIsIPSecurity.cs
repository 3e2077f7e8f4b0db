using System;
using System.Collections;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Samples
{
	/// <summary>
	/// This class demonstrates access and modification of IP restrictions
	/// for IIS ADSI Objects.
	/// </summary>
	public class IIsIPSecurity : IDisposable
	{
		/// <summary>
		/// The ADSI object for a web site or directory; Put and SetInfo on it persist the edited
		/// IPSecurity value.
		/// </summary>
		DirectoryEntry entry;
		/// <summary>
		/// Late-bound COM object holding the restriction lists; edits stay in memory until SetInfo
		/// is called.
		/// </summary>
		Object ipSecurity;
		Type iisIPSecurity;

		/// <summary>
		/// Throws ArgumentException unless the schema class name contains "iisweb", in any case.
		/// </summary>
		public IIsIPSecurity ( DirectoryEntry Entry )
		{
			// Verify DirectoryEntry is for virutal or real directory.
			if ( Entry.SchemaClassName.ToLower().IndexOf("iisweb") < 0 )
				throw new ArgumentException("DirectoryEntry must be of SchemaType IIsWebVirtualDir or IIsWebDirectory");

			// store the current entry
			entry = Entry;

			// Call DirectoryEntry.GetEx for the ADSI property IIsIPSecurity.
			// This method returns the value as an IUnknown 
			Object ipObj = entry.Invoke("GetEx", new object[]{"IPSecurity"});

			// Unwrap the IUnknown pointer to obtain the actual object
			IntPtr unknownValue = Marshal.GetIUnknownForObject(ipObj);
			// The returned object is rebound as this COM class so the members below can be invoked
			// by name.
			Guid clsid = new Guid("{F3287520-BBA3-11D0-9BDC-00A0C922E703}");
			iisIPSecurity = Type.GetTypeFromCLSID (clsid);
			ipSecurity = Marshal.GetTypedObjectForIUnknown (unknownValue,iisIPSecurity);
			// The rebound object holds its own reference; release the one GetIUnknownForObject added.
			Marshal.Release (unknownValue);
		}

		/// <summary>
		/// Releases the ADSI entry handed to the constructor.
		/// </summary>
		public void Dispose()
		{
			entry.Dispose();
		}

		/// <summary>
		/// Put then SetInfo, in that order: Put only stages the value on the entry, SetInfo writes
		/// it back.
		/// </summary>
		public void SetInfo()
		{
			// First call DirectoryEntry.Put to set the data to update.
			// Then call DirectoryEntry.SetInfo to complete the operation.
			object[] parameters = {"IPSecurity", ipSecurity};
			entry.Invoke("Put",parameters);
			entry.Invoke("SetInfo", new object[0]);		
		}

		public bool GrantByDefault
		{
			get
			{
				object result = iisIPSecurity.InvokeMember ("GrantByDefault",BindingFlags.GetProperty,null,ipSecurity,new object[0]);
				// The COM property comes back as an object, so it is parsed from its string form.
				return Boolean.Parse (result.ToString());					  
			}
			set
			{
				object [] parameters = {value};
				iisIPSecurity.InvokeMember ("GrantByDefault",BindingFlags.SetProperty,null,ipSecurity,parameters);
			}
		}

		public ArrayList IPGrant
		{
			get
			{
				object ips = iisIPSecurity.InvokeMember ("IPGrant",BindingFlags.GetProperty,null,ipSecurity,new object[0]);
				// Copied into a new ArrayList, so changing the returned list does not alter the
				// stored restrictions until the setter is used.
				return new ArrayList( (ICollection)ips );
			}
			set
			{
				// The COM property takes a plain object array, so the list is copied into one and
				// wrapped as the single setter argument.
				object [] ips = new Object[value.Count];
				value.CopyTo(ips);
				iisIPSecurity.InvokeMember ("IPGrant",BindingFlags.SetProperty,null,ipSecurity,new object[1]{ips});
			}
		}

		public ArrayList IPDeny
		{
			get
			{
				object ips = iisIPSecurity.InvokeMember ("IPDeny",BindingFlags.GetProperty,null,ipSecurity,new object[0]);
				return new ArrayList( (ICollection)ips );
			}
			set
			{
				object [] ips = new Object[value.Count];
				value.CopyTo(ips);
				iisIPSecurity.InvokeMember ("IPDeny",BindingFlags.SetProperty,null,ipSecurity,new object[1]{ips});
			}
		}

		public ArrayList DomainGrant
		{
			get
			{
				object values = iisIPSecurity.InvokeMember ("DomainGrant",BindingFlags.GetProperty,null,ipSecurity,new object[0]);
				return new ArrayList( (ICollection)values );
			}
			set
			{
				object [] values = new Object[value.Count];
				value.CopyTo(values);
				iisIPSecurity.InvokeMember ("DomainGrant",BindingFlags.SetProperty,null,ipSecurity,new object[1]{values});
			}
		}

		public ArrayList DomainDeny
		{
			get
			{
				object values = iisIPSecurity.InvokeMember ("DomainDeny",BindingFlags.GetProperty,null,ipSecurity,new object[0]);
				return new ArrayList( (ICollection)values );
			}
			set
			{
				object [] values = new Object[value.Count];
				value.CopyTo(values);
				iisIPSecurity.InvokeMember ("DomainDeny",BindingFlags.SetProperty,null,ipSecurity,new object[1]{values});
			}
		}
	}
}
