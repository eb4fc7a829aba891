/*
 * Copies streams in 1 MB chunks, with optional cancellation and a progress callback, and builds
 * text and base64 readers on top of that copy. StringStream works with its nested MemoryStream:
 * Open() gives an empty stream whose bytes are stored as base64 in the owner's data on dispose,
 * while Open(data) decodes base64 into a readable stream.
 */
using System.Text;
using System.IO;
using System;
using System.Threading;

namespace TeltaZo {
	public static class StreamUti{
		public static void Copy(Stream sr,Stream sw,CancellationToken? cancellationToken,Action OnTick) {
			var buffer=new byte[0x100000];
			int cb;
			// Cancellation is checked after each read, so a chunk read when cancellation is
			// requested is dropped; Flush runs in every case.
			while((cb=sr.Read(buffer,0,buffer.Length))>0 && (cancellationToken == null || !cancellationToken.Value.IsCancellationRequested)){
				sw.Write(buffer,0,cb);
				if(OnTick!=null)OnTick();
			}
			sw.Flush();
		}
		public static void Copy(Stream sr,Stream sw,CancellationToken? cancellationToken=null) {
			Copy(sr,sw,cancellationToken,null);
		}
		public static void CopyTo(this Stream sr,Stream sw,CancellationToken? cancellationToken=null) {
			Copy(sr,sw,cancellationToken);
		}

		public static string ReadAll(this Stream sr,Encoding encoding=null) {
			// Disposing the reader also closes sr.
			using(var sr2=(encoding != null ? new StreamReader(sr,encoding):new StreamReader(sr,true)))
				return sr2.ReadToEnd();
		}
		public static string ReadAll64(this Stream sr) {
			using(var ms=new MemoryStream()) {
				Copy(sr,ms);
				return Convert.ToBase64String(ms.ToArray());
			}
		}
		public static void Write(this Stream s,byte[] bytes) {
			s.Write(bytes,0,bytes.Length);
		}
	}

	public class StringStream:IDisposable {
		public class Stream:MemoryStream,IDisposable {
			StringStream owner;
			bool isEncode;
			internal Stream(StringStream owner) {
				this.owner=owner;
				isEncode=true;
			}
			internal Stream(StringStream owner,string data) {
				this.owner=owner;
				byte[] array=Convert.FromBase64String(data);
				Write(array,0,array.Length);
				isEncode=false;
				owner._data=data;
				Position=0;
			}
			/// <summary>
			/// This hides MemoryStream.Dispose, and listing IDisposable again lets using blocks
			/// reach this version. A call through a MemoryStream reference skips the base64
			/// encoding.
			/// </summary>
			public new void Dispose() {
				Close();
				if(isEncode) {
					byte[] array=ToArray();
					owner._data=Convert.ToBase64String(array);
				}
				base.Dispose();
			}
		}
		string _data;
		public StringStream() {
		}
		public Stream Open() {
			return new Stream(this);
		}
		public Stream Open(string data) {
			return new Stream(this,data);
		}
		public void Dispose() {
			_data=null;
		}
		public string data=>_data;
	}
}
