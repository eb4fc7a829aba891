using System;

namespace TeltaZo {
	public class DateTimeEventArgs : EventArgs {
		public System.DateTime dt;

		public DateTimeEventArgs() {
			dt = (DateTime)Defs.Null;
		}

		public DateTimeEventArgs(System.DateTime dt) {
			this.dt = dt;
		}
	}
}
