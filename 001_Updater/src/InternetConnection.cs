using System;
using System.Runtime.InteropServices;

namespace Updater
{
	/// <summary>
	/// Connection check to internet
	/// </summary>
	class InternetConnection
	{
		/// <summary>
		/// Determines whether internet connection exists or not
		/// </summary>
		/// <returns>boolean value indicating existance of connection</returns>
		public bool CheckInternetConnection()
		{
			// The existing state is checked first, so a connection attempt happens only when
			// offline.
			if(CheckForInternetConnectivity())
			{
				return	true;
			}
			
			if(ConnectToInternet())
			{
				return true;
			}

			return false;
		}

		[FlagsAttribute()]
			enum InternetGetConnectedStateFlags : int
		{
			INTERNET_CONNECTION_MODEM = 1,
			INTERNET_CONNECTION_LAN = 2,
			INTERNET_CONNECTION_PROXY = 4,
			INTERNET_CONNECTION_RAS_INSTALLED = 16,
			INTERNET_CONNECTION_OFFLINE = 32,
			INTERNET_CONNECTION_CONFIGURED = 64			
		}
		[DllImport("wininet.dll", SetLastError = true)]
		private static extern bool InternetGetConnectedState
			(out InternetGetConnectedStateFlags Description, int ReservedValue);

		// determines whether internet connectivity exists or not
		public bool CheckForInternetConnectivity()
		{
			// Any OS string containing "win" uses wininet. Elsewhere a connection is assumed. Only
			// the return value is used, and the flags are ignored.
			if(Environment.OSVersion.ToString().ToLower().IndexOf("win") != -1) 
			{
				InternetGetConnectedStateFlags Flags=0;
				return InternetGetConnectedState(out Flags,0);
			}
			else 
			{
				// non windows environment
				return true;
			}
		}

		[DllImport("wininet.dll", SetLastError = true)]
		private static extern int InternetAttemptConnect(int dwReserved);

		// connect to internet
		public bool ConnectToInternet()
		{
			int response=InternetAttemptConnect(0);
			// InternetAttemptConnect returns ERROR_SUCCESS (0) on success.
			if(response==0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
