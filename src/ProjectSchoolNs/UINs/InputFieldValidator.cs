/*
 * Filters typed characters for the TMP_InputField on the same GameObject by running each listed
 * validator on every added character. The character is kept only when every validator accepts it.
 * The validators check the resulting length against a limit, file-name characters, a blacklist or
 * whitelist of chars, and ASCII digits. The list is serialized by reference, so a mix of validator
 * types can be set in the inspector.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class InputFieldValidator : MonoBehaviour
    {
        [SerializeReference] private List<IInputFieldValidate> inputFieldValidates =
            new List<IInputFieldValidate>();

        public List<IInputFieldValidate> InputFieldValidates => inputFieldValidates;

        private void Awake()
        {
            TMP_InputField tmpInputField = GetComponent<TMP_InputField>();
            // Awake requires a TMP_InputField on this GameObject and replaces any existing
            // onValidateInput handler.
            tmpInputField.onValidateInput = OnValidateInput;
        }

        private char OnValidateInput(string text, int charindex, char addedchar)
        {
            for(int i = 0; i < inputFieldValidates.Count; ++i)
            {
                if (!inputFieldValidates[i].IsValidate(text,charindex,addedchar))
                {
                    // Returning '\0' tells TMP_InputField to drop the character; the first failing
                    // validator stops the loop.
                    return '\0';
                }
            }
            return addedchar;
        }
    }

    [Serializable]
    public class InputFieldValidateLengthLimit : IInputFieldValidate
    {
        public int MaxLimit;

        /// <summary>
        /// The limit counts weighted units and not chars: an ASCII char counts as 1 and any char
        /// with 2 or more UTF-8 bytes counts as 2. Example: "ab" plus a CJK char gives 1+1+2=4,
        /// which is rejected when MaxLimit is 3.
        /// </summary>
        public bool IsValidate(string text, int charindex, char addedchar)
        {
            if (GetTransCharNum(text) + GetTransCharNum(addedchar.ToString()) > MaxLimit)
            {
                return false;
            }
            return true;
        }

        int GetTransCharNum(string text)
        {
            int total = 0;
            char[] all = text.ToCharArray();
            for (int i = 0; i < all.Length; ++i)
            {
                total += SingleCharTrans(all[i]);
            }
            return total;
        }
        /// <summary>
        /// The byte count is capped at 2, so 3-byte characters such as CJK weigh the same as 2-byte
        /// ones.
        /// </summary>
        int SingleCharTrans(char c)
        {
            int byteNum = System.Text.Encoding.UTF8.GetBytes(c.ToString()).Length;
            if (byteNum >= 2)
                return 2;
            return byteNum;
        }
    }
    [Serializable]
    public class InputFieldValidateFolderChar : IInputFieldValidate
    {
        /// <summary>
        /// Filled on first use from the platform's invalid file-name list and then reused.
        /// </summary>
        char[] chars;

        public bool IsValidate(string text, int charindex, char addedchar)
        {
            if (chars == null)
                chars = System.IO.Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; ++i)
            {
                if (chars[i] == addedchar)
                    return false;
            }
            return true;
        }
    }
    [Serializable]
    public class InputFieldValidateInvalidateChar : IInputFieldValidate
    {
        //黑名单则排除指定的char，白名单则只允许指定char
        public bool BlackList;
        public char[] Chars;

        public bool IsValidate(string text, int charindex, char addedchar)
        {
            if (BlackList)
            {
                // An empty blacklist allows every character.
                if (Chars == null || Chars.Length == 0)
                    return true;
                for (int i = 0; i < Chars.Length; ++i)
                {
                    if (Chars[i] == addedchar)
                        return false;
                }
                return true;
            }
            else
            {
                // An empty whitelist rejects every character.
                if (Chars == null || Chars.Length == 0)
                    return false;
                for (int i = 0; i < Chars.Length; ++i)
                {
                    if (Chars[i] == addedchar)
                        return true;
                }
                return false;
            }
        }
    }
    [Serializable]
    public class InputFieldValidateNumber : IInputFieldValidate
    {
        /// <summary>
        /// Only ASCII '0' to '9' pass, so signs, decimal points and other digit scripts are
        /// rejected.
        /// </summary>
        public bool IsValidate(string text, int charindex, char addedchar)
        {
            if (addedchar < '0' || addedchar > '9')
            {
                return false;
            }
            return true;
        }
    }
}
