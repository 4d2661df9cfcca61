// Stand-in for Android.Text.InputTypes of Mono.Android (the kind of text a field takes).
namespace Android.Text
{
	[System.Flags]
	public enum InputTypes
	{
		ClassText = 0x1,
		ClassNumber = 0x2,
		TextVariationEmailAddress = 0x20,
		TextVariationPassword = 0x80,
		TextFlagCapSentences = 0x4000
	}
}
