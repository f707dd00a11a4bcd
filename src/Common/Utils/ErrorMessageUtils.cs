/*
 * Maps an error id to its configured description through the game's config reader.
 */
using Game;
using Game.Constant;
using Game.Core.Configs;
using XlsxConvert.Auto.ErrorMsg;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;

namespace Hotfix.Common.Utils
{
	public static class ErrorMessageUtils
	{
		private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();

		/// <summary>
		/// Returns false with a null message when no ErrorMsg row has this ErrorId.
		/// </summary>
		public static bool GetErrorMessage(int errorId, out string message)
		{
			if (!Reader.TryGetRecord<ErrorMsg_Error_Record, int>("ErrorId", errorId, out var record))
			{
				message = null;
				return false;
			}

			message = record.ErrorDescription;
			return true;
		}
	}
}
