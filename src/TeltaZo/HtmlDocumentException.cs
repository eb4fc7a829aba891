/*
 * Exception with a message and a public int field line, which the constructor leaves at 0.
 */
using System;

namespace TeltaZo
{
	public class HtmlDocumentException:Exception
	{
		public int line;
		public HtmlDocumentException(string message):base(message)
		{
		}
	}
}
