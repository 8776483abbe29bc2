namespace ELLEDEX.COMMON
{
    /// <summary>
    /// The older client's message codes (mmStatus of its messages), in the numbering of
    /// MM_EVENT_ID that the core's pages and MMConst.MM_EVENT_JSON_ID use. Codes the core has no
    /// counterpart for lie outside that range.
    /// </summary>
    public enum MM_CODE
    {
        MM_ERROR_NONE = 0,
        MM_COMPOSITION_MSG_COMPOSITION = MM_EVENT_ID.MM_COMPOSITION_LIST,
        MM_COMPOSITION_MSG_LABEL_SET = MM_EVENT_ID.MM_APPLIANCE_RENAME,
        MM_COMPOSITION_MSG_LAYOUT_GET = MM_EVENT_ID.MM_LAYOUT_ADD,
        MM_COMPOSITION_MSG_LAYOUT_SET = MM_EVENT_ID.MM_LAYOUT_OPEN,
        MM_COMPOSITION_MSG_REGION = MM_EVENT_ID.MM_REGION_UPDATE,
        MM_LAYOUT_MSG_ITEM = MM_EVENT_ID.MM_ITEM_OPEN,

        MM_COMPOSITION_MSG_NEW = 101,
        MM_COMPOSITION_LEAVE,
        MM_COMPOSITION_MSG_TOGGLE,
        MM_COMPOSITION_MSG_GET,
        MM_COMPOSITION_MSG_SET,
        MM_COMPOSITION_MSG_JOIN,
        MM_COMPOSITION_MSG_LKG,
        MM_COMPOSITION_MSG_LKG_SET,
    }
}
