namespace OpenCTIS4BLibrary
{
    /// <summary>
    /// The call states a managed conversation moves between, with the numbers of S4BConst.
    /// </summary>
    public enum CallStates
    {
        CALLSTATE_NONE = 0,
        CALLSTATE_INIT_CALL = 5,
        CALLSTATE_RINGING = 10,
        CALLSTATE_ACTIVE = 20,
        CALLSTATE_ONHOLD = 30
    }
}
