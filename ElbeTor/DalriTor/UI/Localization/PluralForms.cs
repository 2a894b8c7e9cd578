namespace ElbeTor.DalriTor.UI.Localization
{
	public enum PluralForms
	{
		/// <summary>
		/// Only this member has an explicit value. The rest count on from it, so the number in a
		/// name is not its value: CMPluralRule7 is 3 and CMPluralRule9 is 4.
		/// </summary>
		CMPluralRuleUnknown = -1,
		CMPluralRule0,
		CMPluralRule1,
		CMPluralRule2,
		CMPluralRule7,
		CMPluralRule9
	}
}
