/*
 * Enumerates the message keys and menu actions used for picking; neither enum sets explicit
 * values, so each member's number is its position, and reordering or inserting members changes
 * those numbers.
 */
namespace DrateVex.Model.Interface
{
    public enum Msg
    {
        OrderNotComleted,
        InvalidBarcodeScanned,
        PromptBeforeSubmitIfNotCompleted,
        SubmitSuccess,
        SubmitProgress,
        SubmitProgressPartial,
        PromptBeforeResetOrderPickings,
        PromptBeforeResetLinePickings,
        PromptBeforeExitOrderWithPicks,
        PromptToAllowOverpick,
        PromptToAllowNotInInventoryPick,
        Location,
        Scanlocation,
        Carton,
        ScanCarton,
        ScanItem,
        SelectALine,
        BarcodeNotInAOrder,
        ValidatingBarcode,
        InvalidBarcode,
        LineAlreadyCompleted,
        CompleteLinePrompt,
        RefreshOrderPrompt,
        RefreshingOrder,
        ErrorBeforeAdjustingStock,
        ViewInventory,
        ViewPickings,
        SelectLocation,
        SelectSize,
        SelectColour,
        SelectGrade,
        SelectRevision,
        SelectBatch,
        SelectUnitOfMeasure,
        SelectExpiryDate,
        UnrecognisedBarcodeForSelectedLine,
        /// <summary>
        /// A separate key from UnrecognisedBarcodeForSelectedLine, with its own position-based
        /// number.
        /// </summary>
        Error_UnrecognisedBarcodeForSelectedLine
    }

    public enum MenuAction
    {
        CompleteLine,
        Completeorder,
        ResetLinePickings,
        ResetOrderPickings,
        RefreshOrder,
        Submit,
        ExitPicking,
        /// <summary>
        /// None has value 7, not 0, so default(MenuAction) is CompleteLine rather than None.
        /// </summary>
        None,
        ChangeLocation,
        SelectLineFilter,
        SelectLineSorting
    }
}
