/*
 * Event data carrying one Text string, which is empty when none is given.
 */
using System;

namespace TeltaZo {
	public class TextEventArgs : EventArgs {
		public string Text;

		public TextEventArgs() {
			Text = string.Empty;
		}

		public TextEventArgs(string Text) {
			this.Text = Text;
		}
	}
}
