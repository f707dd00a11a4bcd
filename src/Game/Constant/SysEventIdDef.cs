namespace Game.Constant
{
    /// <summary>
    /// Ids of the events raised by the app side (engine callbacks, input on scene objects,
    /// localization). They share one key space with EventIdDef, so they stay below
    /// EventIdDef.EventIdMin; PlayEffect is the same event as EventIdDef.UIPlayEffect and carries
    /// the same UIPlayEffectEventContext, PraiseTask the same as EventIdDef.PopUpPraiseDialog.
    /// </summary>
    public enum SysEventIdDef
    {
        /// <summary>Focus gained or lost; context: bool focus.</summary>
        GameFocusChange = 1,
        /// <summary>The application went to the background; no context.</summary>
        OnAppPause = 2,
        /// <summary>The application came back from the background; no context.</summary>
        OnAppResume = 3,
        /// <summary>Pointer pressed on a fog; context: int area id.</summary>
        MouseDown = 4,
        /// <summary>Goods tapped; context: ulong entity id.</summary>
        OnGoodsClick = 5,
        /// <summary>A goods' disappear animation ended; context: ulong entity id.</summary>
        OnGoodsDisappear = 6,
        /// <summary>A goods finished sliding onto its tile; context: ulong entity id.</summary>
        OnGoodsMovingComplete = 7,
        /// <summary>Fog tapped; context: int area id.</summary>
        OnFogClick = 8,
        /// <summary>Artwork tapped; context: int theme task id.</summary>
        ArtworkClickEvent = 9,
        /// <summary>Drag of a spawned tool (shovel, sell) began; context: DragSpawningContext.</summary>
        OnDragSpawningStart = 10,
        /// <summary>Spawned tool dragged; context: DragSpawningContext.</summary>
        OnDragSpawningMoving = 11,
        /// <summary>A text id has no text in the current language; context: string id.</summary>
        LanguageStringMiss = 12,
        /// <summary>Spawned tool dropped; context: DragSpawningContext.</summary>
        OnDragSpawningEnd = 13,
        ClosePhotoGoodsInfoDialog = 14,
        /// <summary>A praise task was reached; context: int comment config id.</summary>
        PraiseTask = (int)EventIdDef.PopUpPraiseDialog,
        PlayEffect = (int)EventIdDef.UIPlayEffect,
    }
}
