/*
 * Holds the settings of one network command (network type, action, message, image, document, app
 * ID and window handle). setData fills them from one string of '-X:value' tokens, and the
 * properties can also be set directly.
 */
namespace BelnoRa.Util
{
    using BelnoRa.Define;
    using System;

    public class CommandParameter
    {
        SNSDef.SNSType m_SNSType;
        ActionType m_ActionType;
        string m_Message;
        string m_Image;
        string m_Document;
        AppType m_AppId;
        IntPtr m_Handle;

        public SNSDef.SNSType SNSType
        {
            get { return m_SNSType; }
            set { m_SNSType = value; }
        }
        public ActionType ActionType
        {
            get { return m_ActionType; }
            set { m_ActionType = value; }
        }
        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }
        public string Image
        {
            get { return m_Image; }
            set { m_Image = value; }
        }
        public string Document
        {
            get { return m_Document; }
            set { m_Document = value; }
        }
        public AppType AppId
        {
            get { return m_AppId; }
            set { m_AppId = value; }
        }
        public IntPtr Handle
        {
            get { return m_Handle; }
            set { m_Handle = value; }
        }
        /// <summary>
        /// parameter must not be null. Text before the first '-?:' pattern is skipped. A value runs
        /// until the next ' -?:' pattern or the end, so it may contain spaces, and the space before
        /// the next token is not part of it. Unknown letters are ignored, and a repeated letter
        /// overwrites the earlier value.
        /// </summary>
        public void setData(string parameter)
        {
            int length = parameter.Length; //parameter string의 길이

            int index = 0; //parameter에서 index

            //parameter에서 token : -?: 를 찾는다.
            while (index < length)
            {
                // Stops before index+2 would leave the string; if no token is found, the second
                // loop does not run and no property changes.
                if (index >= length - 2)
                {
                    break;
                }
                if (parameter[index] == '-' && parameter[index + 2] == ':')
                {
                    break;
                }
                else
                {
                    index++;
                }
            }

            //parameter의 끝까지 찾으면서 각 token에 해당하는 token 별로 set해준다.
            while (index < length - 2)
            {
                // Example '-S:1 -M:hi': the scan stops at index 4 (the space), giving token 'S'
                // and value '1'. Index then becomes 5, no later token is found, indexNext becomes
                // the length 10 and 'M' gets 'hi'.
                int indexNext = index + 3;
                while (indexNext < length - 3)
                {
                    if (parameter[indexNext] == ' ' && parameter[indexNext + 1] == '-' && parameter[indexNext + 3] == ':')
                    {
                        break;
                    }
                    else
                    {
                        indexNext++;
                    }
                }
                // Stopping before length-3 keeps indexNext+3 in range; reaching it means no
                // further token, so the value runs to the end.
                if (indexNext >= length - 3)
                {
                    indexNext = length;
                }

                int indexToken = index + 1;
                int indexStart = index + 3;
                int indexEnd = indexNext - 1;
                int parameterLength = indexEnd - indexStart + 1;
                char token = parameter[indexToken];
                string value = parameter.Substring(indexStart, parameterLength);

                switch (token)
                {
                    case 'S':
                        SNSType = GetSNSType(value);
                        break;
                    case 'A':
                        ActionType = GetActionType(value);
                        break;
                    case 'M':
                        Message = value;
                        break;
                    case 'I':
                        Image = value;
                        break;
                    case 'D':
                        Document = value;
                        break;
                    case 'T':
                        // T and H use Int32.Parse, which throws FormatException on non-numeric
                        // text, while S and A fall back to None and ActionNull through TryParse; H
                        // is read as a 32-bit integer before becoming an IntPtr.
                        AppId = (AppType)Int32.Parse(value);
                        break;
                    case 'H':
                        Handle = (IntPtr)(Int32.Parse(value));
                        break;
                }

                index = indexNext + 1;
            }
        }
        private SNSDef.SNSType GetSNSType(string value)
        {
            int snsType;
            if (int.TryParse(value, out snsType) == true)
            {
                return (SNSDef.SNSType)snsType;
            }
            else
            {
                return SNSDef.SNSType.None;
            }
        }

        private ActionType GetActionType(string value)
        {
            int actionType;
            if (int.TryParse(value, out actionType) == true)
            {
                return (ActionType)actionType;
            }
            else
            {
                return ActionType.ActionNull;
            }
        }
    }
}
