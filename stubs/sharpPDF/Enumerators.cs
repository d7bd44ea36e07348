// Stand-in di sharpPDF.Enumerators (gli enum della libreria sharpPDF): solo i valori che usa PrintScreen.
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
