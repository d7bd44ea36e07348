// Stand-in for sharpPDF.Enumerators (the enums of the sharpPDF library): only the values PrintScreen uses.
namespace sharpPDF.Enumerators
{
	public enum predefinedFont
	{
		csHelvetica,
		csHelveticaBold,
		csHelvetivaBoldOblique
	}

	public enum predefinedAlignment
	{
		csLeft,
		csRight
	}

	public enum predefinedColor
	{
		csWhite,
		csBlack
	}
}
