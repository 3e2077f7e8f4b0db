// Stand-in for the IPSecurity value of IIS's ADSI provider: the default mode and the four
// restriction lists of one node. A node that was never written grants all and lists nothing.
using System;

namespace System.DirectoryServices
{
	public class IPSecurity
	{
		bool grantByDefault = true;
		object[] ipGrant = new object[0];
		object[] ipDeny = new object[0];
		object[] domainGrant = new object[0];
		object[] domainDeny = new object[0];

		public bool GrantByDefault { get { return grantByDefault; } set { grantByDefault = value; } }
		public object[] IPGrant { get { return ipGrant; } set { ipGrant = value; } }
		public object[] IPDeny { get { return ipDeny; } set { ipDeny = value; } }
		public object[] DomainGrant { get { return domainGrant; } set { domainGrant = value; } }
		public object[] DomainDeny { get { return domainDeny; } set { domainDeny = value; } }

		public IPSecurity Copy ( )
		{
			return (IPSecurity)MemberwiseClone();
		}
	}
}
