using System.Collections.Generic;
using UnityEngine;
using strange.extensions.context.api;
using strange.extensions.context.impl;

/// <summary>
/// The start: the engine wakes it first, and its context binds what the views inject.
/// </summary>
public class GameContextView : ContextView
{
    void Awake()
    {
        context = new Context();
        var binder = context.injectionBinder;
        binder.Bind<Stack<PopupView>>().ToValue(new Stack<PopupView>());
        binder.Bind<DatabaseManager>().ToSingleton();
        binder.Bind<PlayerLife>().ToSingleton();
        binder.Bind<PlayerLifeTimer>().ToSingleton();
        binder.Bind<LifePurchaseCommand>().ToSingleton();
        binder.Bind<FacebookManager>().ToSingleton();
        binder.Bind<GameObject>().ToValue(gameObject).ToName(ContextKeys.CONTEXT_VIEW);
    }
}
