/// <summary>
/// Kind of a widget of an event screen (UI_Builder), by name in the event data.
/// </summary>
public enum UI_WidgetType
{
    image,
    label,
    labelClosed,
    labelHeader,
    labelHeader2,
    labelHeader3,
    button,
    buttonOffer,
    buttonLockedIAP,
    timeLabel,
    dayProgress,
    showcaseEvent,
    labelRibbon,
    panel9s,
    labelIcon,
    characterOffer,
    rewardList,
}
