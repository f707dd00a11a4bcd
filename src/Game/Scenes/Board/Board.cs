/*
 * Immutable payload objects carried by board and UI events: dialogs, effect placement, resource
 * gains, merges, goods drops, goods view changes, loading progress and mail counts. Each class
 * sets its fields once in its constructor and holds no behaviour, so a receiver reads them
 * directly. Constructors that take an enumerable or collection copy it into a fresh list, so later
 * edits by the caller do not reach the event. ResourceAddContext and UIResourceAddContext instead
 * keep the caller's list reference. A few constructors resolve display data at build time, such as
 * localized button texts and goods icon paths.
 */
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using UnityEngine;
using System.Collections.Generic;

namespace Hotfix.Game.Scenes.Board
{
    public class DialogContext
    {
        public readonly string Title;
        public readonly string Content;
        public readonly string RedBtnText;
        public readonly string GreenBtnText;

        /// <summary>
        /// Button texts are looked up through LocalizationUtils here, once, so the stored strings
        /// reflect the language active at construction. Title and content are stored exactly as
        /// given. Omitting the last two arguments falls back to the default cancel and confirm
        /// keys.
        /// </summary>
        public DialogContext(string title, string content, string redBtnLocalizeId = "ID_BUTTON_CANCLE", string greenBtnLocalizeId = "ID_BUTTON_CONFIRM")
        {
            Title = title;
            Content = content;
            RedBtnText = LocalizationUtils.GetLocalizedText(redBtnLocalizeId);
            GreenBtnText = LocalizationUtils.GetLocalizedText(greenBtnLocalizeId);
        }
    }

    public class EffectViewEventContext
    {
        public readonly int Delay;
        public readonly Vector2 Position;

        public EffectViewEventContext(int delay, Vector2 position)
        {
            Delay = delay;
            Position = position;
        }
    }

    /// <summary>
    /// The world position and the offset are stored separately rather than summed, so combining
    /// them is left to the receiver.
    /// </summary>
    public class EffectUIEventContext
    {
        public readonly int Delay;
        public readonly Vector3 WorldPosition;
        public readonly Vector3 Offset;
        public EffectUIEventContext(int delay, Vector3 wp, Vector3 offset)
        {
            Delay = delay;
            WorldPosition = wp;
            Offset = offset;
        }
    }

    /// <summary>
    /// The count is stored as given; zero or negative amounts are not rejected here.
    /// </summary>
    public class ResourcesContext
    {
        public readonly ResourceType ResourceType;
        public readonly int ResourcesCount;
        
        public ResourcesContext(ResourceType resourceType,int resourcesCount)
        {
            ResourceType = resourceType;
            ResourcesCount = resourcesCount;
        }
    }

    public class ResourceAddContext
    {
        public readonly ulong EntityId;
        public readonly List<ResourcesContext> ResourcesContexts;
        
        /// <summary>
        /// The list is stored by reference, not copied, so later changes to the caller's list show
        /// up in this context.
        /// </summary>
        public ResourceAddContext(ulong entityId,List<ResourcesContext> contexts)
        {
            EntityId = entityId;
            ResourcesContexts = contexts;
        }
    }

    public class ResourceAddEventContext
    {
        public readonly int Delay;
        /// <summary>
        /// Not readonly, unlike the other fields, so holders may both fill this list and replace
        /// it.
        /// </summary>
        public List<ResourceAddContext> ResourceAddContexts;

        /// <summary>
        /// Starts with an empty list that is meant to be filled after construction.
        /// </summary>
        public ResourceAddEventContext(int delay)
        {
            Delay = delay;
            ResourceAddContexts = new List<ResourceAddContext>();
        }
    }

    public class UIResourceAddContext
    {
        public readonly int Delay;
        public readonly Vector3 Pos;
        public readonly List<ResourcesContext> ResourcesContexts;

        /// <summary>
        /// As with ResourceAddContext, the resource list is shared with the caller rather than
        /// copied.
        /// </summary>
        public UIResourceAddContext(int delay, Vector3 pos, List<ResourcesContext> contexts)
        {
            Delay = delay;
            Pos = pos;
            ResourcesContexts = contexts;
        }
    }

    public class SuperMergeContext
    {
        public readonly int Delay;
        public readonly Vector2Int Location;
        public readonly SuperMergeType SuperMergeType;
        
        public SuperMergeContext(int delay, Vector2Int location,SuperMergeType superMergeType)
        {
            Delay = delay;
            Location = location;
            SuperMergeType = superMergeType;
        }
    }

    public class DropGoodsContext
    {
        public readonly int Delay;

        public readonly Vector2Int StartLocation;
        public readonly List<int> GoodsIds = new List<int>();
        public readonly List<Vector2Int> Targets = new List<Vector2Int>();

        /// <summary>
        /// Both collections are copied element by element, so the caller may reuse them afterwards.
        /// Nothing checks that the ids and targets have the same length. A null collection makes
        /// AddRange throw ArgumentNullException.
        /// </summary>
        public DropGoodsContext(int delay, Vector2Int startLocation,
            IReadOnlyCollection<int> goodsIds, IReadOnlyCollection<Vector2Int> targets)
        {
            Delay = delay;
            StartLocation = startLocation;
            GoodsIds.AddRange(goodsIds);
            Targets.AddRange(targets);
        }
    }

    public class UIPlayEffectEventContext
    {
        public readonly int Delay;
        public readonly Vector3 StartPoint;
        public readonly List<ResourcesContext> ResourcesContexts;

        public UIPlayEffectEventContext(Vector3 startPoint, int delay = 0)
        {
            Delay = delay;
            StartPoint = startPoint;
            ResourcesContexts = new List<ResourcesContext>();
        }

        /// <summary>
        /// Reads transform.position once, so the start point is a snapshot and does not follow
        /// later moves of the transform. A null transform throws here.
        /// </summary>
        public UIPlayEffectEventContext(Transform transform,  int delay = 0)
        {
            Delay = delay;
            StartPoint = transform.position;
            ResourcesContexts = new List<ResourcesContext>();
        }
    }

    public class CustomUIPlayEffectEventContext
    {
        public readonly int Delay;
        public readonly Vector3 StartPoint;
        public readonly Vector3 EndPoint;
        public readonly List<ResourcesContext> ResourcesContexts;

        /// <summary>
        /// Same as UIPlayEffectEventContext but with an explicit end point instead of leaving the
        /// destination to the receiver.
        /// </summary>
        public CustomUIPlayEffectEventContext(Vector3 startPoint, Vector3 endPoint, int delay = 0)
        {
            Delay = delay;
            StartPoint = startPoint;
            EndPoint = endPoint;
            ResourcesContexts = new List<ResourcesContext>();
        }

        /// <summary>
        /// Start point is taken from the transform's position at construction time; the end point
        /// is stored as given.
        /// </summary>
        public CustomUIPlayEffectEventContext(Transform transform, Vector3 endPoint, int delay = 0)
        {
            Delay = delay;
            StartPoint = transform.position;
            EndPoint = endPoint;
            ResourcesContexts = new List<ResourcesContext>();
        }
    }
    
    public class UIMaterialAddEventContext
    {
        public readonly Vector3 StartPosition;
        public readonly Vector3 EndPosition;
        public readonly string IconPath;
        public readonly BubbleFromPart From;

        /// <summary>
        /// Takes a ready icon path; the source part defaults to BubbleFromPart.Common when omitted.
        /// </summary>
        public UIMaterialAddEventContext(Vector3 start, Vector3 end, string iconPath,
            BubbleFromPart form = BubbleFromPart.Common)
        {
            StartPosition = start;
            EndPosition = end;
            IconPath = iconPath;
            From = form;
        }
        
        /// <summary>
        /// Resolves the icon path from the goods id through GoodsUtils at construction, so both
        /// overloads leave IconPath filled and receivers need no goods lookup.
        /// </summary>
        public UIMaterialAddEventContext(Vector3 start, Vector3 end, int goodsId, 
            BubbleFromPart form = BubbleFromPart.Common)
        {
            StartPosition = start;
            EndPosition = end;
            IconPath = GoodsUtils.GetGoodsResourcesPath(goodsId);
            From = form;
        }
    }

    public class DropOtherSceneDataContext
    {
        public readonly List<int> GoodsIds = new List<int>();
        public readonly Vector2Int StartPosition;

        /// <summary>
        /// Copies the ids into the context's own list; passing null throws from AddRange.
        /// </summary>
        public DropOtherSceneDataContext(List<int> goodsIds, Vector2Int startPosition)
        {
            GoodsIds.AddRange(goodsIds);
            StartPosition = startPosition;
        }
    }

    public class CraftsmenWorkingContext
    {
        public readonly ulong EntityId;
        public readonly ulong TargetEntityId;
        public readonly int ReduceTimes;
        public readonly Vector2Int WorkPlace;

        /// <summary>
        /// Links the working entity to its target entity and the cell it works at; reduceTimes is
        /// stored without any range check.
        /// </summary>
        public CraftsmenWorkingContext(ulong entityId, ulong targetEntityId, int reduceTimes, Vector2Int workPlace)
        {
            EntityId = entityId;
            TargetEntityId = targetEntityId;
            ReduceTimes = reduceTimes;
            WorkPlace = workPlace;
        }
    }
    
    public class UIInScreenContext
    {
        public readonly Vector3 ScreenPoint;
        public readonly Vector2 SizeDelta;
        
        public UIInScreenContext(Vector3 screenPoint, Vector2 sizeDelta)
        {
            ScreenPoint = screenPoint;
            SizeDelta = sizeDelta;
        }
    }

    public class GoodsViewAddContext
    {
        public readonly int Delay;
        public readonly bool PlayAppearAnim;
        public readonly bool DroppedEffect;
        public readonly List<ulong> EntityIds;
        public readonly ulong ShowInfoEntityId;

        /// <summary>
        /// The entities are enumerated once into a new list, so a lazy sequence is evaluated here.
        /// Defaults give an appearing animation, no drop effect, and a ShowInfoEntityId of 0.
        /// </summary>
        public GoodsViewAddContext(int delay, IEnumerable<ulong> entities, bool playAppearAnim = true,
            bool droppedEffect = false, ulong showInfoEntityId = 0)
        {
            Delay = delay;
            PlayAppearAnim = playAppearAnim;
            DroppedEffect = droppedEffect;
            EntityIds = new List<ulong>(entities);
            ShowInfoEntityId = showInfoEntityId;
        }
    }

    public class GoodsViewRemoveContext
    {
        public readonly Vector2Int TargetLocation;
        public readonly List<ulong> EntityIds;

        /// <summary>
        /// Entities are copied into a new list, so the caller's sequence can change afterwards
        /// without affecting the event.
        /// </summary>
        public GoodsViewRemoveContext(Vector2Int location, IEnumerable<ulong> entities)
        {
            TargetLocation = location;
            EntityIds = new List<ulong>(entities);
        }
    }

    public class GoodsViewMergePreviewContext
    {
        public readonly Vector2Int TargetLocation;
        public readonly List<ulong> EntityIds;

        /// <summary>
        /// Same shape and copying as GoodsViewRemoveContext but used for a merge preview; the
        /// target location is stored as given.
        /// </summary>
        public GoodsViewMergePreviewContext(Vector2Int location, IEnumerable<ulong> entities)
        {
            TargetLocation = location;
            EntityIds = new List<ulong>(entities);
        }
    }
    
    public class LoadingContext
    {
        public readonly LoadingType Type;
        public readonly int LoadingCount;
        public readonly int LoadFinishCount;

        /// <summary>
        /// Both counts default to 0, and nothing checks that the finished count stays within the
        /// total. For example, (type, 10, 3) describes three of ten loads done.
        /// </summary>
        public LoadingContext(LoadingType type, int loadingCount = 0, int loadFinishCount = 0)
        {
            Type = type;
            LoadingCount = loadingCount;
            LoadFinishCount = loadFinishCount;
        }
    }
    
    public class MailStateChangeContext
    {
        public readonly int MailCount;
        public readonly int NeedReadMailCount;
        public readonly int NeedRecvMailCount;
        public readonly int SaveMailCount;
        public readonly int NeedReadSaveMailCount;
        public readonly int NeedRecvSaveMailCount;

        /// <summary>
        /// Six counts passed by position in a fixed order: inbox total, unread, unclaimed, then the
        /// same three for saved mail. Swapping two arguments compiles silently and mislabels the
        /// counts.
        /// </summary>
        public MailStateChangeContext(int mailCount, int needReadMailCount, int needRecvMailCount, int saveMailCount, int needReadSaveMailCount, int needRecvSaveMailCount)
        {
            MailCount = mailCount;
            NeedReadMailCount = needReadMailCount;
            NeedRecvMailCount = needRecvMailCount;
            SaveMailCount = saveMailCount;
            NeedReadSaveMailCount = needReadSaveMailCount;
            NeedRecvSaveMailCount = needRecvSaveMailCount;
        }
    }
}
