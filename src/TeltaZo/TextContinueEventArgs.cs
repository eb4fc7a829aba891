/*
 * Event data with a Text value and a Continue flag; Text starts empty unless given and Continue
 * always starts true.
 */
using System;

namespace TeltaZo {
	public class TextContinueEventArgs : EventArgs {
		public string Text;
		public bool Continue;

		public TextContinueEventArgs() {
			Text = string.Empty;
			Continue = true;
		}

		public TextContinueEventArgs(string Text) {
			this.Text = Text;
			Continue = true;
		}
	}
}
