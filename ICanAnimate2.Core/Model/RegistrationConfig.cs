using System;
using System.Xml;
using System.Linq;
using ICanAnimate2.ReactiveModel;
using System.IO;

namespace ICanAnimate2.Model
{
	public class RegistrationAppConfig
	{
		public readonly TimeSpan TrialTime;
		public readonly Guid[] AppGuids;
		public readonly DateTime? InstallTime;
		public readonly Value<ProductKey> CurrentProductKey;
		public readonly IValueRead<RegistrationState> CurrentRegistrationState;

		public RegistrationAppConfig(TimeSpan trialTime, Guid[] appGuids, DateTime? installTime, ProductKey initialKey)
		{
			this.TrialTime = trialTime;
			this.AppGuids = appGuids;
			this.InstallTime = installTime;
			this.CurrentProductKey = new Value<ProductKey>(initialKey);
			this.CurrentRegistrationState = CurrentProductKey.Select(x => RegistrationStatus.GetState(this, x));
		}

		public bool IsRegistered()
		{
			return RegistrationStatus.GetState(this, CurrentProductKey.Current) == RegistrationState.Registered;
		}
	}

	public static class RegistrationStatus
	{
		public static int TrialDaysLeft(RegistrationAppConfig appConfig)
		{
			if (appConfig.InstallTime.HasValue)
			{
				var expireTime = appConfig.InstallTime.Value.Add(appConfig.TrialTime);
				var remaining = expireTime.Subtract(DateTime.Now);
				return (int)Math.Ceiling(remaining.TotalDays);
			}
			return 0;
		}

		public static RegistrationState GetState(RegistrationAppConfig appConfig, ProductKey key)
		{
			if (key != null && appConfig.AppGuids.Any(x => key.IsValid(x)))
			{
				return RegistrationState.Registered;
			}
			if (appConfig.InstallTime.HasValue)
			{
				if (DateTime.Now.Subtract(appConfig.InstallTime.Value) <= appConfig.TrialTime)
				{
					return RegistrationState.InTrial;
				}
			}
			return RegistrationState.TrialExpired;
		}
	}

	public static class RegistrationIO
	{
		public static RegistrationAppConfig LoadRegistration()
		{
			return RegistrationIO.FromFile(ApplicationConstants.SkuSettings.LocalRegistrationFile, ApplicationConstants.TrialTime, ApplicationConstants.SkuSettings.RegistrationKeyGuids);
		}

		public static RegistrationAppConfig FromFile(string filename, TimeSpan trialTime, Guid[] appGuids)
		{
			ProductKey key = null;
			DateTime? installTime = null;
			if (File.Exists(filename))
			{
				var xml = new XmlDocument();
				xml.Load(filename);
				var keyNode = xml.SelectSingleNode("Registration/ProductKey");
				if (keyNode != null)
				{
					ProductKey.TryParse(keyNode.InnerText, out key);
				}
				var installTimeNode = xml.SelectSingleNode("Registration/InstallTime");
				if (installTimeNode != null)
				{
					DateTime dt;
					if (DateTime.TryParse(installTimeNode.InnerText, out dt))
					{
						installTime = dt;
					}
				}
			}
			return new RegistrationAppConfig(trialTime, appGuids, installTime, key);
		}
	}
}
