/*
 * Builds one lookup of error texts, grouped under string keys taken from StringTable, and picks a
 * text for an ErrorTypes value by matching a computed key string against those groups. The
 * constructor fills thirteen groups that each cover the same six ErrorTypes values, and Instance
 * hands out one lazily created shared table. GetMessage tries an exact case-insensitive match,
 * then a derived shorter key, then a set of composed candidate keys. If none of these match, it
 * falls back to the group registered first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElbeTor.DalriTor.Localization;

namespace App
{
    internal class ErrorMessageTable
    {
        #region messages

        /// <summary>
        /// Backing field for Instance; it stays null until the first Instance read creates the
        /// table.
        /// </summary>
        private static ErrorMessageTable _me;
        /// <summary>
        /// Outer key selects a group and the inner key selects the error kind; GetMessage assumes
        /// every group holds all six ErrorTypes entries that the constructor writes.
        /// </summary>
        public Dictionary<string, Dictionary<ErrorTypes, string>> Messages;
        #endregion

        /// <summary>
        /// Each group is built as a full inner dictionary before Messages.Add runs, so a group is
        /// never added half filled. Add throws ArgumentException if two StringTable keys resolve to
        /// the same string, so the outer keys must stay distinct.
        /// </summary>
        public ErrorMessageTable()
        {
            // Created with the default comparer, so lookups through the indexer and ContainsKey
            // are case-sensitive; GetMessage works around this by resolving the stored key first.
            Messages = new Dictionary<string, Dictionary<ErrorTypes, string>>();

            Dictionary<ErrorTypes, string> table1 = new Dictionary<ErrorTypes, string>();
            table1[ErrorTypes.WinBuilder32bits] = StringTable.Get(15975);
            table1[ErrorTypes.WinBuilder64bits] = StringTable.Get(16074);
            table1[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(16226);
            table1[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(16327);
            table1[ErrorTypes.DotNetDeveloper] = StringTable.Get(16388);
            table1[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(16461);
            // This group's key is also the final fallback in GetMessage, so it must stay
            // registered or every unmatched lookup throws.
            Messages.Add(StringTable.Get(2372), table1);

            Dictionary<ErrorTypes, string> table2 = new Dictionary<ErrorTypes, string>();
            table2[ErrorTypes.WinBuilder32bits] = StringTable.Get(16500);
            table2[ErrorTypes.WinBuilder64bits] = StringTable.Get(16627);
            table2[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(16833);
            table2[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(16958);
            table2[ErrorTypes.DotNetDeveloper] = StringTable.Get(17045);
            table2[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(17100);
            Messages.Add(StringTable.Get(3798), table2);

            Dictionary<ErrorTypes, string> table3 = new Dictionary<ErrorTypes, string>();
            table3[ErrorTypes.WinBuilder32bits] = StringTable.Get(17146);
            table3[ErrorTypes.WinBuilder64bits] = StringTable.Get(17280);
            table3[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(17446);
            table3[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(17555);
            table3[ErrorTypes.DotNetDeveloper] = StringTable.Get(17652);
            table3[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(17739);
            Messages.Add(StringTable.Get(17135), table3);

            Dictionary<ErrorTypes, string> table4 = new Dictionary<ErrorTypes, string>();
            table4[ErrorTypes.WinBuilder32bits] = StringTable.Get(17768);
            table4[ErrorTypes.WinBuilder64bits] = StringTable.Get(17869);
            table4[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(18075);
            table4[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(18192);
            table4[ErrorTypes.DotNetDeveloper] = StringTable.Get(18283);
            table4[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(18380);
            Messages.Add(StringTable.Get(3819), table4);

            Dictionary<ErrorTypes, string> table5 = new Dictionary<ErrorTypes, string>();
            table5[ErrorTypes.WinBuilder32bits] = StringTable.Get(18401);
            table5[ErrorTypes.WinBuilder64bits] = StringTable.Get(18522);
            table5[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(18654);
            table5[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(18784);
            table5[ErrorTypes.DotNetDeveloper] = StringTable.Get(18875);
            table5[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(18970);
            Messages.Add(StringTable.Get(3824), table5);

            Dictionary<ErrorTypes, string> table6 = new Dictionary<ErrorTypes, string>();
            table6[ErrorTypes.WinBuilder32bits] = StringTable.Get(19001);
            table6[ErrorTypes.WinBuilder64bits] = StringTable.Get(19044);
            table6[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(19115);
            table6[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(19158);
            table6[ErrorTypes.DotNetDeveloper] = StringTable.Get(19195);
            table6[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(19226);
            Messages.Add(StringTable.Get(3829), table6);

            Dictionary<ErrorTypes, string> table7 = new Dictionary<ErrorTypes, string>();
            table7[ErrorTypes.WinBuilder32bits] = StringTable.Get(19249);
            table7[ErrorTypes.WinBuilder64bits] = StringTable.Get(19338);
            table7[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(19494);
            table7[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(19583);
            table7[ErrorTypes.DotNetDeveloper] = StringTable.Get(19658);
            table7[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(19723);
            Messages.Add(StringTable.Get(3834), table7);

            Dictionary<ErrorTypes, string> table8 = new Dictionary<ErrorTypes, string>();
            table8[ErrorTypes.WinBuilder32bits] = StringTable.Get(19750);
            table8[ErrorTypes.WinBuilder64bits] = StringTable.Get(19853);
            table8[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(20005);
            table8[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(20122);
            table8[ErrorTypes.DotNetDeveloper] = StringTable.Get(20213);
            table8[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(16461);
            Messages.Add(StringTable.Get(3844), table8);

            Dictionary<ErrorTypes, string> table9 = new Dictionary<ErrorTypes, string>();
            table9[ErrorTypes.WinBuilder32bits] = StringTable.Get(20286);
            table9[ErrorTypes.WinBuilder64bits] = StringTable.Get(20387);
            table9[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(20545);
            table9[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(20644);
            table9[ErrorTypes.DotNetDeveloper] = StringTable.Get(20733);
            table9[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(20804);
            Messages.Add(StringTable.Get(3855), table9);

            Dictionary<ErrorTypes, string> table10 = new Dictionary<ErrorTypes, string>();
            table10[ErrorTypes.WinBuilder32bits] = StringTable.Get(20841);
            table10[ErrorTypes.WinBuilder64bits] = StringTable.Get(20934);
            table10[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(21084);
            table10[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(21195);
            table10[ErrorTypes.DotNetDeveloper] = StringTable.Get(21282);
            table10[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(21349);
            Messages.Add(StringTable.Get(3860), table10);

            Dictionary<ErrorTypes, string> table11 = new Dictionary<ErrorTypes, string>();
            table11[ErrorTypes.WinBuilder32bits] = StringTable.Get(21390);
            table11[ErrorTypes.WinBuilder64bits] = StringTable.Get(21493);
            table11[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(21594);
            table11[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(21699);
            table11[ErrorTypes.DotNetDeveloper] = StringTable.Get(21762);
            table11[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(21817);
            Messages.Add(StringTable.Get(3870), table11);

            Dictionary<ErrorTypes, string> table12 = new Dictionary<ErrorTypes, string>();
            table12[ErrorTypes.WinBuilder32bits] = StringTable.Get(21844);
            table12[ErrorTypes.WinBuilder64bits] = StringTable.Get(21859);
            table12[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(21896);
            table12[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(21921);
            table12[ErrorTypes.DotNetDeveloper] = StringTable.Get(21942);
            table12[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(21959);
            Messages.Add(StringTable.Get(3886), table12);

            Dictionary<ErrorTypes, string> table13 = new Dictionary<ErrorTypes, string>();
            table13[ErrorTypes.WinBuilder32bits] = StringTable.Get(21968);
            table13[ErrorTypes.WinBuilder64bits] = StringTable.Get(22067);
            table13[ErrorTypes.DotNetDevelopement32bits] = StringTable.Get(22227);
            table13[ErrorTypes.DotNetDevelopement64bits] = StringTable.Get(22318);
            table13[ErrorTypes.DotNetDeveloper] = StringTable.Get(22407);
            table13[ErrorTypes.DotNetDeveloperPremium] = StringTable.Get(22476);
            // Adding a group means writing all six ErrorTypes entries, because GetMessage indexes
            // the inner dictionary directly and throws KeyNotFoundException for a missing one.
            Messages.Add(StringTable.Get(3897), table13);
        }

        #region properties
        /// <summary>
        /// Every caller that goes through this property shares the same table and its Messages
        /// dictionary, so changes made to Messages are seen by all of them.
        /// </summary>
        static public ErrorMessageTable Instance
        {
            get
            {
                // Construction happens on the first read only; later reads return the stored
                // object without rebuilding the StringTable lookups.
                if (ErrorMessageTable._me == null)
                {
                    ErrorMessageTable._me = new ErrorMessageTable();
                }
                return ErrorMessageTable._me;
            }
        }
        #endregion

        /// <summary>
        /// Returns the text for t from the first group whose key matches, trying the steps in this
        /// order. Each step's indexer throws if t is not one of the six stored ErrorTypes values.
        /// </summary>
        public string GetMessage(ErrorTypes t)
        {
            // The computed string is lowercased here, which is why the later comparisons either
            // ignore case or go through the stored key.
            string cultureName = ProtectedHolder16.Invoke(SharedHolder076.Invoke(), StringTable.Get(409), StringTable.Get(412)).ToLowerInvariant();
            KeyValuePair<string, Dictionary<ErrorTypes, string>> match;
            // Any and First each scan Messages linearly with a case-insensitive comparison, so a
            // stored key that differs from the computed string only in case still matches here.
            if (Messages.Any(m => m.Key.Equals(cultureName, StringComparison.InvariantCultureIgnoreCase)))
            {
                match = Messages.First(m => m.Key.Equals(cultureName, StringComparison.InvariantCultureIgnoreCase));
                // Replacing the computed string with the stored key is needed because the
                // dictionary indexer is case-sensitive. For example, a stored "Ab" matched by a
                // computed "ab" would throw if "ab" were used to index, but it succeeds with "Ab".
                cultureName = match.Key;
                return this.Messages[cultureName][t];
            }
            // This step only runs when the computed string has this exact length; otherwise it
            // goes straight to the next length check.
            if (cultureName.Length == ConstantTable.Get(8188))
            {
                // Derives a second key from part of the computed string using two constants as
                // arguments.
                string language = InstanceHolder072.Invoke(cultureName, ConstantTable.Get(8192), ConstantTable.Get(8196));
                // Unlike the other steps, this test uses the dictionary's own case-sensitive
                // comparer, so the derived string must match a stored key's case exactly. A miss
                // falls through to the next check instead of returning.
                if (Messages.ContainsKey(language) == true)
                {
                    return this.Messages[language][t];
                }
            }
            // A separate length check, not an else branch, so it is also reached after the
            // previous step finds nothing.
            if (cultureName.Length == ConstantTable.Get(8200))
            {
                // Candidates are tried in this array order, and the first one that matches wins,
                // so reordering the entries can change which group is chosen.
                string[] regions = new string[]
                {
                    StringTable.Get(3803),
                    StringTable.Get(15945),
                    StringTable.Get(15950),
                    StringTable.Get(15955)
                };
                foreach (string region in regions)
                {
                    // Each candidate is built from a fixed StringTable string, the computed string
                    // and one region entry, then matched case-insensitively like the first step.
                    string candidate = Holder143.Invoke(StringTable.Get(15960), cultureName, region);
                    if (Messages.Any(m => m.Key.Equals(candidate, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        match = Messages.First(m => m.Key.Equals(candidate, StringComparison.InvariantCultureIgnoreCase));
                        // As in the first step, the stored key replaces the candidate so that the
                        // case-sensitive indexer finds it.
                        candidate = match.Key;
                        return this.Messages[candidate][t];
                    }
                }
            }
            // Reached when every earlier step finds nothing, including strings of any other
            // length, so the group registered first in the constructor is the default answer.
            return Messages[StringTable.Get(2372)][t];
        }
    }
}
