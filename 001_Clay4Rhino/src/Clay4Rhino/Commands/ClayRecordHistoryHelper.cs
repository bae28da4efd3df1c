/*
 * Registers a hidden, transparent, non-undoable command whose run does nothing but report success;
 * its constructor stores the created instance in a static field that Instance returns.
 */
using System;
using Rhino;
using Rhino.Commands;

namespace Clay4Rhino.Commands
{
	[CommandStyle(Style.Hidden | Style.Transparent | Style.DoNotRepeat | Style.NotUndoable)]
	[System.Runtime.InteropServices.Guid("0b8c000a-0b07-4fb7-b439-c18a9224bc7c")]
	public sealed class ClayRecordHistoryHelper : Command
	{
		private static ClayRecordHistoryHelper _instance;
		public ClayRecordHistoryHelper()
		{
			_instance = this;
		}
		
		public static ClayRecordHistoryHelper Instance
		{
			get { return _instance; }
		}
		
		public override string EnglishName => "ClayHistoryHeler";

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			return Result.Success;
		}
	}
}
