/*
 * Small shared contracts: a code-and-description pair, orders for display names, a listener that
 * receives exceptions, and a drawer contract. The drawer takes label placement calls and event
 * subscriptions, both keyed by id. DisplayNameFormatEnum starts at 1, so 0 matches no name.
 */
namespace PelriTra
{
    using System;

    public interface INomenc
    {
        string Code { get; set; }
        string Description { get; set; }
    }

    public enum DisplayNameFormatEnum
    {
        FirstMiddleLast = 1,
        LastFirstMiddle = 2,
        FirstLast = 3,
        LastFirst = 4
    }

    public interface IExceptionListener
    {
        void ExceptionRecived(Exception exception);
    }

    public interface IDrawer
    {
        ScreenOrientation _screenOrientation { get; set; }
        float _screenHeight { get; set; }
        float _screenWidth { get; set; }
        void DrawLabel(string id, string text, int x, int y, float height, float widt, string commandName, params string[] propertyValues);
        void Suscribe(string id, EventHandler e);
    }
}
