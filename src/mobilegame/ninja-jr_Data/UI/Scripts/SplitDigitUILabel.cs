/*
 * Shows a number one digit per label: Set writes a digit into the label at an index and ignores
 * indexes past the end.
 */
using UnityEngine;

public class SplitDigitUILabel : MonoBehaviour 
{
    [SerializeField] private UILabel[] _digits;

    private string[] _digitTable = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

    public void Set(int index, int digit)
    {
        if (index < _digits.Length)
        {
            // The digit must be 0 to 9, because it indexes the ten-entry table.
            _digits[index].text = _digitTable[digit];
        }
    }

    public int DigitLength
    {
        get { return _digits.Length; }
    }
}
