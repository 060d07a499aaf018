/*
 * iOS adapter: reports channel "ios" and an empty MAC address. It keeps the base Version.tw
 * reading and writing, and its notification methods report success.
 */
using UnityEngine;
using System;

namespace GameSDK
{
	public class IosApplication : GameApplication
	{
	    public IosApplication()
	    {

	    }

        public override string Channel()
        {
            return "ios";
        }

        public override string Version()
        {
            return base.Version();
        }

        public override string UpdateBagIP()
        {
            return base.UpdateBagIP();
        }

		public override void SetVersion(string version)
		{
			base.SetVersion(version);
		}

		public override string MacAddress()
		{
			return string.Empty;
		}

		public override bool setLocalNotify(int notifyId, string title, string content, string extras, string triggerTime)
		{

			// triggerTime needs at least five hyphen-separated integers in year, month, day, hour,
			// minute order. Fewer parts throw on indexing, and non-numeric text throws in
			// int.Parse.
			string[] parts = triggerTime.Split(new char[] { '-' });//年月日时分
			int year = int.Parse(parts[0]);
			int month = int.Parse(parts[1]);
			int day = int.Parse(parts[2]);
			int hour = int.Parse(parts[3]);
			int minute = int.Parse(parts[4]);

			return true;
		}

		public override bool removeLocalNotify(int notifyId)
		{
			return true;
		}
	}
}
