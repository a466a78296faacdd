/*
 * Defines a connection status enum with Offline at 0 and Online at 2.
 */
using UnityEngine;

	public class CommConstants
	{
        public enum Status
		{
			Offline = 0,
			Online = 2,
		}
	}
