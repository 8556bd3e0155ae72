/*
 * A single notice card. Setup fills the title and message, colours the accent and title by notice
 * type, sizes the card to the message, wires the open and close callbacks and makes the card
 * transparent. The owner fades the card in with SetOpacity and reads Hovered to pause its timeout.
 */
using FixOS.Data;
using FixOS.Runtime;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FixOS.UI
{
    // Alert card; hovering pauses its timeout.
    public class NotificationToast : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _messageText;
        [SerializeField] private Image _accent;
        [SerializeField] private Button _openButton;
        [SerializeField] private Button _closeButton;
        [SerializeField] private CanvasGroup _group;
        public GameNotice Notice { get; private set; }
        public bool Hovered { get; private set; }
        public void Setup(GameNotice notice, bool canOpen, Action open, Action close)
        {
            Notice=notice;
            _titleText.text=notice.Title; _messageText.text=notice.Text;
            // Errors are red, warnings amber, successes green, and any other type blue.
            Color colour=notice.Type==NoticeType.Error?new Color(.75f,.27f,.30f):notice.Type==NoticeType.Warning?new Color(.78f,.49f,.13f):notice.Type==NoticeType.Success?new Color(.14f,.55f,.43f):new Color(.16f,.39f,.91f);
            _accent.color=colour;_titleText.color=colour;
            const float width=464f;
            float textHeight=Mathf.Ceil(_messageText.GetPreferredValues(notice.Text,width,10000f).y)+8f;
            _messageText.rectTransform.sizeDelta=new Vector2(width,textHeight);
            ((RectTransform)transform).sizeDelta=new Vector2(530f,Mathf.Max(144f,textHeight+100f));
			_openButton.interactable=canOpen;
            // Listeners are added without removing earlier ones. NotificationView instantiates a
            // fresh toast for each notice, so each toast gets one Setup.
            _openButton.onClick.AddListener(()=>open());_closeButton.onClick.AddListener(()=>close());
            // The card starts invisible; its opacity then comes from the owner's fade.
            _group.alpha=0;
        }
        public void SetOpacity(float opacity) { _group.alpha=opacity; }
        public void OnPointerEnter(PointerEventData eventData) { Hovered=true; }
        public void OnPointerExit(PointerEventData eventData) { Hovered=false; }
    }
}
