/*
 * Event data carrying one integer Id, which is 0 when none is given.
 */
using System;

namespace TeltaZo {
	public class IdEventArgs : EventArgs {
		public int Id;

		public IdEventArgs() {
			Id = 0;
		}

		public IdEventArgs(int Id) {
			this.Id = Id;
		}
	}
}
