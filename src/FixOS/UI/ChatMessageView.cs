/*
 * Chat rows that size themselves to their message text. Sync takes a list of row instances and
 * matches it to the message list: it reuses rows, creates missing ones from the prefab and hides
 * any that are left over. Each row recomputes its height whenever its rect changes size, because
 * wrapped text height depends on the width.
 */
using System.Collections.Generic;
using FixOS.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    public class ChatMessageView:MonoBehaviour
    {
        [SerializeField]
        TMP_Text _senderText;
        [SerializeField]
        TMP_Text _bodyText;
        [SerializeField]
        Image _background;
        [SerializeField]
        LayoutElement _layout;

        public void Setup(string sender,string text,bool outgoing)
        {
            _senderText.text=sender;
            _bodyText.text=text;
            _background.color=outgoing?
                new Color(0.86f,0.91f,1f):
                Color.white;
            RefreshLayout();
        }

        void OnRectTransformDimensionsChange()
        {
            RefreshLayout();
        }

        /// <summary>
        /// The rows list is owned by the caller and only grows, so the hidden rows get reused on a
        /// later call.
        /// </summary>
        public static void Sync(
            List<ChatMessageView> rows,
            ChatMessageView prefab,
            Transform parent,
            IReadOnlyList<ChatMessage> messages,
            string nickname)
        {
            for(int i=0;i<messages.Count;i++)
            {
                // Rows are appended in index order, so the list never has gaps. A new row is
                // created only when index i has just reached the end of the list.
                if(i==rows.Count)
                    rows.Add(Instantiate(prefab,parent));
                ChatMessage message=messages[i];
                rows[i].Setup(
                    message.Sender,
                    message.Text,
                    message.Sender==nickname);
                rows[i].gameObject.SetActive(true);
            }
            // For example, with 5 rows and 3 messages, rows 3 and 4 are deactivated but kept.
            for(int i=messages.Count;i<rows.Count;i++)
                rows[i].gameObject.SetActive(false);
        }

        void RefreshLayout()
        {
            if(_bodyText==null || _layout==null)return;

            // Skips layout while the rect has no usable width, for example before the first layout
            // pass.
            float width=((RectTransform)transform).rect.width-48f;
            if(width<=0f)return;

            // Measures the wrapped text with a very tall limit so the height is not capped.
            // Example: row width 348 gives 300; a measured height of 40.3 rounds up to 41, plus 8
            // gives 49.
            float preferredHeight=Mathf.Ceil(
                _bodyText.GetPreferredValues(_bodyText.text,width,10000f).y)+8f;
            _bodyText.rectTransform.sizeDelta=new Vector2(-48f,preferredHeight);

            // Continuing the example, 49+86=135, which is above the 100 floor. The layout element
            // is written only on a real change, which avoids needless layout rebuilds.
            float height=Mathf.Max(100f,preferredHeight+86f);
            if(Mathf.Abs(_layout.preferredHeight-height)>0.1f)
                _layout.preferredHeight=height;
        }
    }
}
