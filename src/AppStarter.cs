/*
 * Entry point on an STA thread that hands the arguments to AppFrameWrapper.Run.
 */
using System;
using Talretec.Frame;
using BelnoRa;

namespace BelnoRa
{
	internal sealed class AppStarter
	{
		[STAThread]
		public static void Main(string[] args)
		{
            AppFrameWrapper appFrameWrapper = new AppFrameWrapper();
            appFrameWrapper.Run(args);
        }
	}
}
