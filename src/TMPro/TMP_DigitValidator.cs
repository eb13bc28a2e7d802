using System;


namespace TMPro
{
    [Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function for custom data type: Digit
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // Only ASCII digits pass; each is appended and the caret moves one place.
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            // Returning char 0 rejects any other character, leaving text and caret unchanged.
            return (char)0;
        }
    }
}
