// Stand-in for the instrument's licence store and its logical licence handler. The store refuses
// every feature; the handler passes the notices that the host raises to their subscribers.
using System;
using System.Collections.Generic;
using Agilent.SA.LogicalLicenseInterfaces;

namespace Agilent.SA.LogicalLicenseInterfaces
{
   public interface ILicenseState<T>
   {
      bool IsLicensed(T feature);
   }

   public interface ILogicalLicenseHandler
   {
      void Subscribe(string name, EventHandler handler);

      /// <summary>
      /// Host-side: tells the subscribers of that name that its licence changed.
      /// </summary>
      void RaiseNotice(string name, EventArgs e);
   }

   public class LogicalLicenseChangedEventArgs : EventArgs
   {
   }
}

namespace Agilent.SA.LicenseHandlerInterfaces
{
   public enum ProductFamilyEnum
   {
      Other,
      MeasRX,
      WidebandVector
   }

   public static class LicenseUtil
   {
      /// <summary>
      /// The family of the instrument, a hardware fact.
      /// </summary>
      public static ProductFamilyEnum InstrumentProductFamily { get; set; }

      /// <summary>
      /// Hands the licence state of that property; the store licenses no feature.
      /// </summary>
      public static bool TryGetLicenseProperty<T>(string name, out ILicenseState<T> state, bool refresh)
      {
         state = new RefusedLicenseState<T>();
         return true;
      }

      private class RefusedLicenseState<T> : ILicenseState<T>
      {
         public bool IsLicensed(T feature)
         {
            return false;
         }
      }
   }

   public static class LicenseHandlerHelper
   {
      private static readonly ILogicalLicenseHandler _handler = new LogicalLicenseHandler();

      public static ILogicalLicenseHandler GetLicenseHandler()
      {
         return _handler;
      }

      private class LogicalLicenseHandler : ILogicalLicenseHandler
      {
         private readonly Dictionary<string, EventHandler> _subscribers = new Dictionary<string, EventHandler>();

         public void Subscribe(string name, EventHandler handler)
         {
            _subscribers.TryGetValue(name, out EventHandler handlers);
            _subscribers[name] = handlers + handler;
         }

         public void RaiseNotice(string name, EventArgs e)
         {
            _subscribers.TryGetValue(name, out EventHandler handlers);
            handlers?.Invoke(this, e);
         }
      }
   }
}
