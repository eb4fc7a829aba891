/*
 * Event data that carries one DateTime, set to Defs.Null when none is given.
 */
using System;

namespace TeltaZo {
	public class DateTimeEventArgs : EventArgs {
		public System.DateTime dt;

		public DateTimeEventArgs() {
			dt = Defs.Null;
		}

		public DateTimeEventArgs(System.DateTime dt) {
			this.dt = dt;
		}
	}
}
