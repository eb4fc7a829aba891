/*
 * Declares an internal class that inherits all its behaviour from SerializableChildDef and adds
 * only an empty public constructor.
 */
using TeltaZo;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection.Emit;
using System.Data.SqlClient;
using System.ComponentModel.Design;


namespace BelleLio
{
	internal class EditorManager : SerializableChildDef
	{
		public EditorManager()
		{
		}
	}
}
