/*
 * Base class for views built through a fixed pipeline. A static factory creates the type by
 * reflection, calls Create with an assets pool, awaits the subclass's Load, then Activate, then
 * Open, and hides the waiting panel on every exit path. Activate binds attributed public fields
 * and methods by reflection and records bound sub-views, so that Open, Close, Unload and Destroy
 * pass down to them. Top views get a fresh AssetsPool and release it when destroyed, while
 * sub-views share their parent's pool and destroy token. Recycle runs Close, Unload and Destroy,
 * then completes any task handed out by WaitForRecycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Audio;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.Attribute;
using Hotfix.Engine.Base.Extensions.Member;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Views.Components;
using UnityEngine;
using vFrame.Core.Loggers;
using vFrame.Core.Utils;
using Logger = vFrame.Core.Loggers.Logger;
using Object = UnityEngine.Object;

namespace Hotfix.Engine.Views
{
	/// <summary>
	/// IsTopView returns true only when the ViewLevelAttribute it looks up reports TopView, so this
	/// Undefine level counts as not top.
	/// </summary>
	[ViewLevel(ViewDef.ViewLevel.Undefine)]
	public abstract class View : BaseObject<IAssetsPool>, IView
	{
		public int PlaySoundById(SoundIdDef soundId, bool loop = false)
		{
			return PlaySoundById((int)soundId, loop);
		}

		/// <summary>
		/// Returns 0 when there is no record or its Path is empty. Otherwise the path is rooted
		/// under the audio bundle folder, StartTime is read as milliseconds and Volume as a
		/// percentage: StartTime 1500 and Volume 80 play from 1.5 s at 0.8.
		/// </summary>
		public int PlaySoundById(int cfgId, bool loop = false)
		{
			var record = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader().GetRecord<XlsxConvert.Auto.AudioConf.AudioConf_Sound_Record>("Id", cfgId);
			if (null == record || string.IsNullOrEmpty(record.Path))
			{
				return 0;
			}

			var audioManager = Singleton<HotfixApp>.Instance().GetAudioManager();
			var path = PathUtils.Combine("Assets/Bundles/Audio", record.Path);
			var startTime = record.StartTime / 1000f;
			var id = audioManager.PlaySound(path, record.Volume / 100f, loop, startTime);
			return id;
		}

		public void StopSound(int audioId)
		{
			Singleton<HotfixApp>.Instance().GetAudioManager().StopSound(audioId);
		}

		public int PlayMusicById(MusicIdDef musicId)
		{
			return PlayMusicById((int)musicId);
		}

		/// <summary>
		/// Same lookup as sounds, returning 0 when nothing is found, but music always loops and has
		/// no start offset.
		/// </summary>
		public int PlayMusicById(int cfgId)
		{
			var record = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetConfigReader().GetRecord<XlsxConvert.Auto.AudioConf.AudioConf_Music_Record>("Id", cfgId);
			if (null == record || string.IsNullOrEmpty(record.Path))
			{
				return 0;
			}

			var audioManager = Singleton<HotfixApp>.Instance().GetAudioManager();
			var path = PathUtils.Combine("Assets/Bundles/Audio", record.Path);
			var id = audioManager.PlayMusic(path, record.Volume / 100f, true);
			return id;
		}

		public void StopCurrentMusic()
		{
			Singleton<HotfixApp>.Instance().GetAudioManager().StopCurrentMusic();
		}

		public void StopMusic(int audioId)
		{
			Singleton<HotfixApp>.Instance().GetAudioManager().StopMusic(audioId);
		}

		/// <summary>
		/// Filled only by SaveSubViews during binding and emptied only by DistroySubViews. The
		/// order of entries is the order in which fields were bound.
		/// </summary>
		private readonly List<SubViewInfo> _subViews = new List<SubViewInfo>();
		/// <summary>
		/// Created by WaitForRecycle and completed, then set to null, by WaitComplete at the end of
		/// Recycle.
		/// </summary>
		protected UniTaskCompletionSource<object> UCS;
		protected IAssetsPool AssetsPool;

		/// <summary>
		/// Created in OnCreate(IAssetsPool) and set to null by Clear. Open and Close use it, so a
		/// view must be created with a pool first.
		/// </summary>
		private EventListener<View> _eventListener;
		/// <summary>
		/// Holds the enum's default value until Activate sets Activated. After that, Open sets
		/// Opened and Close sets Closed.
		/// </summary>
		private ViewDef.ViewState _viewState;

		protected View()
		{
		}

		/// <summary>
		/// Records sub-views only for SubView component bindings. A single binding stores the field
		/// value itself, while a range binding stores each element of an IList or each value of an
		/// IDictionary. A range value of any other kind records nothing.
		/// </summary>
		private void SaveSubViews(BindingAttribute attribute, FieldInfo field)
		{
			void SaveSubView(object obj, BindingAttribute attr)
			{
				// Each element is cast with as, so an entry whose object is not a View is stored
				// with a null SubView.
				var subView = obj as View;
				_subViews.Add(new SubViewInfo(subView, attr));
			}

			if (attribute.GetComponentType() != ViewDef.ComponentType.SubView)
			{
				return;
			}

			// Read after the handle's Binding has run, so the field already holds the bound
			// object.
			var value = field.GetValue(this);
			if (!attribute.UsingRangeBinding())
			{
				SaveSubView(value, attribute);
				return;
			}

			if (value is IList list)
			{
				foreach (var l in list)
				{
					SaveSubView(l, attribute);
				}
				return;
			}

			if (value is IDictionary dictionary)
			{
				foreach (var val in dictionary.Values)
				{
					SaveSubView(val, attribute);
				}
			}
		}

		/// <summary>
		/// Sub-views are opened one at a time in recorded order, each with the context carried by
		/// its own attribute.
		/// </summary>
		private async UniTask OpenSubViews()
		{
			foreach (var subViewInfo in _subViews)
			{
				await subViewInfo.SubView.Open(subViewInfo.Attribute.GetContext());
			}
		}

		private void CloseSubViews()
		{
			foreach (var subViewInfo in _subViews)
			{
				subViewInfo.SubView.Close();
			}
		}

		private void UnloadSubViews()
		{
			foreach (var subViewInfo in _subViews)
			{
				subViewInfo.SubView.Unload();
			}
		}

		/// <summary>
		/// After destroying each sub-view, the list is cleared so that a later pass does not reach
		/// them again.
		/// </summary>
		private void DistroySubViews()
		{
			foreach (var subViewInfo in _subViews)
			{
				subViewInfo.SubView.Destroy();
			}

			_subViews.Clear();
		}

		/// <summary>
		/// Binding walks the declared public instance fields down to the given depth, hands each
		/// one with a BindingAttribute to the handle for its component type, and records sub-views
		/// for the bindings that succeed. It then does the same for public methods with
		/// ComponentEventAttribute, using the event handles.
		/// </summary>
		private async UniTask BindCompoments(int depth)
		{
			var containerType = GetType();
			var fieldInfos =
				containerType.GetFieldsEx(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance,
					depth);
			for (var i = 0; i < fieldInfos.Length; ++i)
			{
				var field = fieldInfos[i];
				if (!field.IsPublic)
				{
					continue;
				}

				Logger.Debug(LogTagDef.View, "ComponentBinder Try bind field:{0}", field.Name);
				var attribute = containerType.GetCustomAttributeEx<BindingAttribute>(field, false);
				if (attribute == null)
				{
					continue;
				}

				var type = attribute.GetComponentType();
				var handle = BindingDef.ComponentBindingHandles[type];
				if (handle == null)
				{
					Logger.Warning(LogTagDef.View, "Cannot find binding handle for attribute:{0}", attribute);
					continue;
				}

				// A failed field binding is logged and skipped, and it is never recorded as a
				// sub-view.
				if (!await handle.Binding(this, field, attribute))
				{
					Logger.Warning(LogTagDef.View, "Handle Binding failed, field:{0}", field.Name);
					continue;
				}

				SaveSubViews(attribute, field);
			}

			var methodInfos =
				containerType.GetMethodsEx(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance,
					depth);
			foreach (MethodInfo methodInfo in methodInfos)
			{
				if (!methodInfo.IsPublic)
				{
					continue;
				}

				Logger.Debug(LogTagDef.View, "ComponentBinder Try bind method:{0} IsPublic:{1}", methodInfo.Name,
					methodInfo.IsPublic);
				var customAttributesEx = containerType.GetCustomAttributesEx<ComponentEventAttribute>(methodInfo, false);
				if (customAttributesEx == null)
				{
					continue;
				}

				foreach (var attr in customAttributesEx)
				{
					var handle = BindingDef.EventBindingHandles[attr.GetEventType()];
					if (handle == null)
					{
						Logger.Warning(LogTagDef.View, "Cannot find binding handle for attribute:{0}", attr);
						continue;
					}

					// Event bindings are neither awaited nor checked for success.
					handle.Binding(this, methodInfo, attr);
				}
			}
		}

		protected override void OnCreate()
		{
		}

		/// <summary>
		/// Keeps the pool for asset loads and sub-view creation, and builds the event listener that
		/// Open and Close need.
		/// </summary>
		protected override void OnCreate(IAssetsPool assetsPool)
		{
			AssetsPool = assetsPool;
			_eventListener = new EventListener<View>(this);
		}

		/// <summary>
		/// Only a top view owns its pool, since sub-views share it. A sub-view therefore leaves the
		/// assets alone, and only the top view removes them. Sub-views are destroyed before the
		/// listener is dropped.
		/// </summary>
		protected override void OnDestroy()
		{
			if (null != AssetsPool && IsTopView(GetType()))
			{
				AssetsPool.RemoveAllAssets();
				AssetsPool = null;
			}

			DistroySubViews();
			Clear();
		}

		public ViewDef.ViewState GetViewState()
		{
			return _viewState;
		}

		/// <summary>
		/// Base lookup searches the scene with GameObject.Find and returns null when no object
		/// matches.
		/// </summary>
		public virtual Transform TransformFind(string path, bool absolute = false)
		{
			var go = GameObject.Find(path);
			return !go ? null : go.transform;
		}

		/// <summary>
		/// This token is passed to sub-view creation and async asset loads, tying their lifetime to
		/// this view.
		/// </summary>
		protected abstract CancellationToken GetDestroyCancellationToken();

		/// <summary>
		/// Returns false when the view is already open. Sub-views open before this view's OnOpen,
		/// and events are registered and the state becomes Opened only when OnOpen returns true. A
		/// false result leaves the state unchanged.
		/// </summary>
		public virtual async UniTask<bool> Open(object context = null)
		{
			if (_viewState == ViewDef.ViewState.Opened)
			{
				return false;
			}

			Logger.Debug(LogTagDef.View, "View {0} Open", GetType());
			await OpenSubViews();
			var res = await OnOpen(context);
			if (!res)
			{
				Logger.Info(LogTagDef.View, "View {0} OnOpen return false", GetType());
				return false;
			}

			// Events are registered with the same depth that was used for component binding.
			_eventListener.RegisterEvents(GetBindingDepth());
			_viewState = ViewDef.ViewState.Opened;
			return true;
		}

		/// <summary>
		/// Returns false when the view is already closed or OnClose declines. Sub-views close only
		/// after this view's own OnClose succeeds.
		/// </summary>
		public virtual bool Close()
		{
			if (_viewState == ViewDef.ViewState.Closed)
			{
				return false;
			}

			var res = OnClose();
			if (!res)
			{
				Logger.Info(LogTagDef.View, "View {0} OnClose return false", GetType());
				return false;
			}

			CloseSubViews();
			_eventListener.UnregisterEvents();
			_viewState = ViewDef.ViewState.Closed;
			return true;
		}

		/// <summary>
		/// Refresh runs without checking the view state.
		/// </summary>
		public async UniTask<bool> Refresh(object context = null)
		{
			var res = await OnRefresh(context);
			return res;
		}

		/// <summary>
		/// Refuses top-view types by returning null. Anything else is created with this view's pool
		/// and destroy token and goes through the full load, activate and open pipeline.
		/// </summary>
		public async UniTask<IView> CreateSubView(Type type, Transform parent, object context = null)
		{
			if (IsTopView(type))
			{
				return null;
			}

			return await CreateView(type, AssetsPool, parent, GetDestroyCancellationToken(), context);
		}

		public async UniTask<T> CreateSubView<T>(Transform parent, object context = null) where T : class, IView
		{
			return await CreateSubView(typeof(T), parent, context) as T;
		}

		/// <summary>
		/// The prefab and loadSync values travel as the extra args of the subclass's Load.
		/// </summary>
		public async UniTask<IView> CreateSubView(Type type, Transform parent, string prefab, bool loadSync = false, object context = null)
		{
			if (IsTopView(type))
			{
				return null;
			}

			return await CreateView(type, AssetsPool, parent, GetDestroyCancellationToken(), context, prefab, loadSync);
		}

		public async UniTask<T> CreateSubView<T>(Transform parent, string prefab, bool loadSync = false, object context = null) where T : class, IView
		{
			return await CreateSubView(typeof(T), parent, prefab, loadSync, context) as T;
		}

		/// <summary>
		/// Wraps an existing GameObject, which is passed to Load as its only arg with a null
		/// parent, then activates and opens it.
		/// </summary>
		public async UniTask<IView> CreateSubViewByGameObject(Type type, GameObject go, object context = null)
		{
			if (IsTopView(type))
			{
				return null;
			}

			return await CreateViewByGameObject(type, go, AssetsPool, GetDestroyCancellationToken(), context);
		}

		public async UniTask<T> CreateSubViewByGameObject<T>(GameObject go, object context = null) where T : class, IView
		{
			return await CreateSubViewByGameObject(typeof(T), go, context) as T;
		}

		/// <summary>
		/// Like CreateSubViewByGameObject but stops after activation, so the view is bound but not
		/// opened.
		/// </summary>
		public async UniTask<IView> ActivateSubViewByGameObject(Type type, GameObject go)
		{
			if (IsTopView(type))
			{
				return null;
			}

			return await ActivateViewByGameObject(type, go, AssetsPool, GetDestroyCancellationToken());
		}

		public async UniTask<T> ActivateSubViewByGameObject<T>(GameObject go) where T : class, IView
		{
			return await ActivateSubViewByGameObject(typeof(T), go) as T;
		}

		/// <summary>
		/// Transform variants forward the transform's gameObject to the GameObject versions.
		/// </summary>
		public async UniTask<IView> CreateSubViewByTransform(Type type, Transform transform, object context = null)
		{
			return await CreateSubViewByGameObject(type, transform.gameObject, context);
		}

		public async UniTask<T> CreateSubViewByTransform<T>(Transform transform, object context = null) where T : class, IView
		{
			return await CreateSubViewByGameObject(typeof(T), transform.gameObject, context) as T;
		}

		public async UniTask<IView> ActivateSubViewByTransform(Type type, Transform transform)
		{
			return await ActivateSubViewByGameObject(type, transform.gameObject);
		}

		public async UniTask<T> ActivateSubViewByTransform<T>(Transform transform) where T : class, IView
		{
			return await ActivateSubViewByGameObject(typeof(T), transform.gameObject) as T;
		}

		public void RecycleSubView(IView view)
		{
			view.Recycle();
		}

		/// <summary>
		/// Order matters: BeforeRecycle, then Close. If Close returns false, which includes a view
		/// that is already Closed, nothing further happens. Otherwise sub-views and then this view
		/// unload, Destroy runs, and any waiter is released.
		/// </summary>
		public void Recycle()
		{
			BeforeRecycle();
			var res = Close();
			if (!res)
			{
				return;
			}

			UnloadSubViews();
			Unload();
			Destroy();
			WaitComplete();
		}

		/// <summary>
		/// Each call replaces UCS, so only the most recent caller is completed. Cancelling the
		/// token cancels that task, and the default token never cancels.
		/// </summary>
		public UniTask<object> WaitForRecycle(CancellationToken token = default)
		{
			UCS = new UniTaskCompletionSource<object>();
			token.Register(() =>
			{
				UCS?.TrySetCanceled(token);
			});
			return UCS.Task;
		}

		/// <summary>
		/// Clearing UCS after setting the result makes a second completion a no-op.
		/// </summary>
		protected virtual void WaitComplete()
		{
			UCS?.TrySetResult(null);
			UCS = null;
		}

		/// <summary>
		/// Binds components and then runs OnActivate, which means bound fields are ready inside
		/// OnActivate. The base version always returns true.
		/// </summary>
		protected virtual async UniTask<bool> Activate()
		{
			Logger.Debug(LogTagDef.View, "View {0} Activate", GetType());
			await BindCompoments(GetBindingDepth());
			OnActivate();
			_viewState = ViewDef.ViewState.Activated;
			return true;
		}

		protected virtual void Clear()
		{
			_eventListener = null;
		}

		protected virtual void OnActivate()
		{
		}

		protected virtual UniTask<bool> OnOpen(object context)
		{
			return UniTask.FromResult(true);
		}

		protected virtual bool OnClose()
		{
			return true;
		}

		protected virtual UniTask<bool> OnRefresh(object context = null)
		{
			return UniTask.FromResult(true);
		}
		protected virtual bool OnShow()
		{
			return true;
		}
		protected virtual bool OnHide()
		{
			return true;
		}

		protected virtual void AfterCreated()
		{
		}

		protected virtual void BeforeRecycle()
		{
		}

		/// <summary>
		/// Depth used both for reflection binding and for event registration. Subclasses raise it
		/// to include members declared in base classes.
		/// </summary>
		protected virtual int GetBindingDepth()
		{
			return 1;
		}

		/// <summary>
		/// CreateView asks for this when no parent is given, which is always the case for top
		/// views.
		/// </summary>
		protected virtual Transform GetTopViewInitialParent()
		{
			return null;
		}

		/// <summary>
		/// The attribute lookup is called with true, and a type without a ViewLevelAttribute counts
		/// as not top.
		/// </summary>
		private static bool IsTopView(Type type)
		{
			var attribute = type.GetCustomAttributeEx<ViewLevelAttribute>(true);
			var result = attribute != null && attribute.GetViewLevel() == ViewDef.ViewLevel.TopView;
			Logger.Debug(LogTagDef.View, "IsTopView type {0}, result {1}", type, result);
			return result;
		}

		protected static ModuleBase GetModule(Type type)
		{
			return Singleton<HotfixApp>.Instance().GetModuleManager().GetModule(type);
		}

		protected static T GetModule<T>() where T : ModuleBase
		{
			return Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<T>();
		}

		protected T LoadAsset<T>(string path) where T : Object
		{
			return AssetsPool.LoadAsset<T>(path);
		}

		protected async UniTask<T> LoadAssetAsync<T>(string path) where T : Object
		{
			return await AssetsPool.LoadAssetAsync<T>(path, GetDestroyCancellationToken());
		}

		protected abstract UniTask<bool> Load(Transform parent, CancellationToken token, params object[] args);

		protected abstract void Unload();

		/// <summary>
		/// A view that fails to activate is recycled before false is returned, so the caller only
		/// needs to drop the reference.
		/// </summary>
		private static async UniTask<bool> ActivateView(View view)
		{
			var activated = await view.Activate();
			if (activated)
			{
				return true;
			}

			Logger.Warning(LogTagDef.View, "Type {0} activate failed", view.GetType());
			view.Recycle();
			return false;
		}

		/// <summary>
		/// Same as ActivateView but for Open: on failure the view is recycled here.
		/// </summary>
		private static async UniTask<bool> OpenView(IView view, object context)
		{
			var opened = await view.Open(context);
			if (opened)
			{
				return true;
			}

			Logger.Warning(LogTagDef.View, "Type {0} open failed", view.GetType());
			view.Recycle();
			return false;
		}

		/// <summary>
		/// Shared pipeline: instantiate, pick a parent, Create with the pool, then Load, Activate
		/// and Open. Any false result returns null, and the waiting panel is hidden on every return
		/// path.
		/// </summary>
		private static async UniTask<IView> CreateView(Type type, IAssetsPool pool, Transform parent, CancellationToken token, object context = null, params object[] args)
		{
			Logger.Debug(LogTagDef.View, "CreateView Instance {0}", type);
			if (!(Activator.CreateInstance(type) is View view))
			{
				Logger.Warning(LogTagDef.View, "CreateView Instance {0} failed", type);
				return null;
			}

			// Unity's bool conversion treats a destroyed Transform as missing too.
			if (!parent)
			{
				parent = view.GetTopViewInitialParent();
			}

			// Create with the pool comes before Load, so that loading can use AssetsPool.
			view.Create(pool);
			var uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
			uiManager.ShowWaitingPanel();
			try
			{
				var loaded = await view.Load(parent, token, args);
				if (!loaded)
				{
					Logger.Warning(LogTagDef.View, "CreateView Type {0} Load failed", view.GetType());
					uiManager.HideWaitingPanel();
					return null;
				}

				var activated = await ActivateView(view);
				if (!activated)
				{
					Logger.Warning(LogTagDef.View, "CreateView Type {0} Activate failed", view.GetType());
					uiManager.HideWaitingPanel();
					return null;
				}

				var opened = await OpenView(view, context);
				if (!opened)
				{
					Logger.Warning(LogTagDef.View, "CreateView Type {0} Open failed", view.GetType());
					uiManager.HideWaitingPanel();
					return null;
				}
			}
			catch
			{
				uiManager.HideWaitingPanel();
				throw;
			}

			uiManager.HideWaitingPanel();
			// AfterCreated runs only for a view that has loaded, activated and opened.
			view.AfterCreated();
			return view;
		}

		/// <summary>
		/// Rejects non-top types. Each top view gets its own new AssetsPool and a null parent, so
		/// GetTopViewInitialParent chooses where it goes.
		/// </summary>
		public static async UniTask<IView> CreateTopView(Type type, CancellationToken token, object context = null)
		{
			if (!IsTopView(type))
			{
				Logger.Warning(LogTagDef.View, "CreateView Type {0} failed, is not top view", type);
				return null;
			}

			return await CreateView(type, new AssetsPool(), null, token, context);
		}

		/// <summary>
		/// The result is cast with as, so a T that does not match the created type yields null.
		/// </summary>
		public static async UniTask<T> CreateTopView<T>(CancellationToken cancellationToken = default, object context = null) where T : class
		{
			return await CreateTopView(typeof(T), cancellationToken, context) as T;
		}

		/// <summary>
		/// A top view opened with a context and no cancellation.
		/// </summary>
		public static async UniTask<T> CreateTopView<T>(object context) where T : class
		{
			return await CreateTopView(typeof(T), CancellationToken.None, context) as T;
		}

		/// <summary>
		/// A top view from the given prefab, opened with a context and no cancellation.
		/// </summary>
		public static async UniTask<T> CreateTopView<T>(string prefab, object context, bool loadSync = false) where T : class
		{
			return await CreateTopView(typeof(T), CancellationToken.None, prefab, loadSync, context) as T;
		}

		public static async UniTask<IView> CreateTopView(Type type, CancellationToken token, string prefab, bool loadSync = false, object context = null)
		{
			if (!IsTopView(type))
			{
				Logger.Warning(LogTagDef.View, "CreateView Type {0} failed, is not top view", type);
				return null;
			}

			return await CreateView(type, new AssetsPool(), null, token, context, prefab, loadSync);
		}

		public static async UniTask<T> CreateTopView<T>(CancellationToken token, string prefab, bool loadSync = false, object context = null) where T : class
		{
			return await CreateTopView(typeof(T), token, prefab, loadSync, context) as T;
		}

		/// <summary>
		/// Instantiates the view and loads it around the given object, then activates it without
		/// opening. A failed activation is recycled inside ActivateView.
		/// </summary>
		private static async UniTask<IView> ActivateViewByGameObject(Type type, GameObject go, IAssetsPool pool, CancellationToken token)
		{
			Logger.Debug(LogTagDef.View, "CreateViewByGameObject Instance {0}", type);
			if (!(Activator.CreateInstance(type) is View view))
			{
				Logger.Warning(LogTagDef.View, "CreateViewByGameObject Instance {0} failed", type);
				return null;
			}

			view.Create(pool);

			var uiManager = Singleton<HotfixApp>.Instance().GetUIManager();
			uiManager.ShowWaitingPanel();
			var loaded = await view.Load(null, token, go);
			if (!loaded)
			{
				Logger.Warning(LogTagDef.View, "CreateViewByGameObject Type {0} Load failed", type);
				uiManager.HideWaitingPanel();
				return null;
			}

			var activated = await ActivateView(view);
			if (!activated)
			{
				Logger.Warning(LogTagDef.View, "CreateViewByGameObject Type {0} Activate failed", type);
				uiManager.HideWaitingPanel();
				return null;
			}

			uiManager.HideWaitingPanel();
			return view;
		}

		/// <summary>
		/// Opens the activated view outside the waiting panel. An open failure returns null after
		/// OpenView has recycled the view.
		/// </summary>
		private static async UniTask<IView> CreateViewByGameObject(Type type, GameObject go, IAssetsPool pool, CancellationToken token, object context = null)
		{
			var view = await ActivateViewByGameObject(type, go, pool, token) as View;
			if (null == view)
			{
				Logger.Warning(LogTagDef.View, "CreateViewByGameObject {0} ActivateViewByGameObject failed", type);
				return null;
			}

			var opened = await OpenView(view, context);
			if (!opened)
			{
				Logger.Warning(LogTagDef.View, "CreateViewByGameObject Type {0} Open failed", type);
				return null;
			}

			return view;
		}

		/// <summary>
		/// Walks every type in View's assembly that is assignable to View, including View itself.
		/// For each, it runs the same attribute lookups used by binding and creation at depth 1 and
		/// discards the results.
		/// </summary>
		public static void WarmUp()
		{
			var parentType = typeof(View);
			var asm = parentType.Assembly;
			var types = asm.GetTypes();
			foreach (var type in types)
			{
				if (!parentType.IsAssignableFrom(type))
				{
					continue;
				}

				type.GetCustomAttributeEx<ViewLevelAttribute>(true);
				type.GetCustomAttributeEx<SoundAttribute>(false);
				type.GetCustomAttributeEx<UIViewAttribute>(false);
				type.GetCustomAttributeEx<AssetAttribute>(true);

				var fieldInfos =
					type.GetFieldsEx(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance, 1);
				foreach (var field in fieldInfos)
				{
					type.GetCustomAttributeEx<BindingAttribute>(field, false);
				}

				var methodInfos =
					type.GetMethodsEx(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance, 1);
				foreach (var info in methodInfos)
				{
					type.GetCustomAttributesEx<ComponentEventAttribute>(info, false);
					type.GetCustomAttributesEx<EventAttribute>(info, false);
					type.GetCustomAttributesEx<VoteAttribute>(info, false);
				}
			}
		}
	}
}
