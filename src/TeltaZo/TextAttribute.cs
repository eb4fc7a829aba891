/*
 * Attribute whose text is resolved on each read: marked texts go through CultureUti.JSonToCulture,
 * all others through CultureUti.Delocalize.
 */
namespace TeltaZo {
	public class TextAttribute:System.Attribute {
		string _text;
		public TextAttribute(string text) { _text = text; }
		public string text {
			get {
				if(StringUti.IsNull(_text)) return _text;
				if(_text.StartsWith("Â§Â§"))
					return CultureUti.JSonToCulture(_text);
				return CultureUti.Delocalize(_text,true,true,null);
			}
		}
	}
}
