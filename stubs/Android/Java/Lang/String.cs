// Stand-in for Java.Lang.String and Java.Lang.ICharSequence of Mono.Android.
namespace Java.Lang
{
	public interface ICharSequence
	{
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string _value;

		public String (string value)
		{
			_value = value ?? string.Empty;
		}

		public override string ToString () => _value;
	}
}
