/*
 * Switches the connect button and tooltip of a panel between two horizontal layouts, using the
 * inspector values below. The base class picks SetPhoneX or SetNormal each time the object is
 * enabled.
 */
using UnityEngine;
using UI.iPhoneX;

public class PhoneXFacebookPanel : PhoneXCustomizer 
{
    [Header("Links")]
    public RectTransform ConnectBtn;
    public RectTransform Tooltip;

    [Header("Values")]
    public float NormalConnectBtnWidth;
    public float PhoneXConnectBtnWidth;
    
    [Space]
    public float NormalConnectBtnX;
    public float PhoneXConnectBtnX;

    [Space]
    public float NormalTooltipWidth;
    public float PhoneXTooltipWidth;
    
    [Space]
    public float NormalTooltipX;
    public float PhoneXTooltipX;
        
    public override void SetPhoneX()
    {
        // Only width and x change. Each new vector copies the current height or y, so the vertical
        // layout set in the scene is kept.
        ConnectBtn.sizeDelta = new Vector2(PhoneXConnectBtnWidth, ConnectBtn.sizeDelta.y);
        ConnectBtn.anchoredPosition = new Vector2(PhoneXConnectBtnX,ConnectBtn.anchoredPosition.y);

        Tooltip.sizeDelta = new Vector2(PhoneXTooltipWidth, Tooltip.sizeDelta.y);
        Tooltip.anchoredPosition = new Vector2(PhoneXTooltipX,Tooltip.anchoredPosition.y);
    }

    public override void SetNormal()
    {
        // Mirrors SetPhoneX with the Normal values, so toggling between the two always lands on
        // one of the two inspector layouts.
        ConnectBtn.sizeDelta = new Vector2(NormalConnectBtnWidth, ConnectBtn.sizeDelta.y);
        ConnectBtn.anchoredPosition = new Vector2(NormalConnectBtnX,ConnectBtn.anchoredPosition.y);

        Tooltip.sizeDelta = new Vector2(NormalTooltipWidth, Tooltip.sizeDelta.y);
        Tooltip.anchoredPosition = new Vector2(NormalTooltipX,Tooltip.anchoredPosition.y);
    }
}
