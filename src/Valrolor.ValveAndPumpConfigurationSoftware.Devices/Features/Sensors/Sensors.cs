/*
 * Merges four separate sensor collections (pressure, axis position, axis velocity, rotation speed)
 * into one observable list. The constructor subscribes to the Changed event of each source that is
 * not null and fills the list once. Every later source change, and every TransducerInterface
 * change on a listed sensor, re-runs a diff that removes vanished sensors and inserts new ones.
 * Sensors with a transducer interface are kept in ascending interface number order; sensors
 * without one are appended. A lock serializes these updates, since they can come from several
 * sources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors
{
   public class Sensors:Valrolor.Common.NotifyChangeCollection<Sensor>
   {
      private readonly AxisPositionSensors _axisPositionSensors;
      private readonly AxisVelocitySensors _axisVelocitySensors;
      private readonly PressureSensors _pressureSensors;
      private readonly RotationSpeedSensors _rotationSpeedSensors;
      /// <summary>
      /// Guards the whole diff so that two change notifications cannot edit Items at the same time.
      /// </summary>
      private readonly object _updateLock =new Object();
      public Sensors(AxisPositionSensors axisPositionSensors, AxisVelocitySensors axisVelocitySensors, PressureSensors pressureSensors, RotationSpeedSensors rotationSpeedSensors,Action changeAction):base(null)
      {
         _axisPositionSensors = axisPositionSensors;
         _axisVelocitySensors=axisVelocitySensors;
         _pressureSensors=pressureSensors;
         _rotationSpeedSensors=rotationSpeedSensors;
         var toUpdate = new List<Valrolor.Common.INotifyChangeCollection>();
         toUpdate.Add(axisPositionSensors);
         toUpdate.Add(axisVelocitySensors);
         toUpdate.Add(pressureSensors);
         toUpdate.Add(rotationSpeedSensors);
         foreach (var i in toUpdate)
         {
            if(i is not null)
               i.Changed +=(object s, EventArgs a)=> updateList();
         }
         // Fills the list from the current source contents; ChangeAction is only assigned after
         // this first fill.
         updateList();
         ChangeAction = changeAction;
      }

      private void updateList()
      {
         lock(_updateLock)
            updateListInsideLock();
      }
      private void updateListInsideLock()
      {
         // Starts by treating every current sensor as stale; each sensor still found in a source
         // is struck off, and whatever remains is removed.
         var toBeRemoved = new List<Sensor>(this.Items);
         var toBeAdded = new List<Sensor>();
         // All four sources follow the same pattern, and the toBeAdded check stops a sensor found
         // in two sources from being inserted twice.
         if (_pressureSensors is not null)
            foreach (var PressureSensor in _pressureSensors)
            {
               if (Items.Contains(PressureSensor))
               {
                  if (toBeRemoved.Contains(PressureSensor))
                     toBeRemoved.Remove(PressureSensor);
               }
               else
               {
                  if (!toBeAdded.Contains(PressureSensor))
                     toBeAdded.Add(PressureSensor);
               }
            }
         if (_axisPositionSensors is not null)
            foreach (var axisPositionSensor in _axisPositionSensors)
            {
               if (Items.Contains(axisPositionSensor))
               {
                  if (toBeRemoved.Contains(axisPositionSensor))
                     toBeRemoved.Remove(axisPositionSensor);
               }
               else
               {
                  if (!toBeAdded.Contains(axisPositionSensor))
                     toBeAdded.Add(axisPositionSensor);
               }
            }
         if (_axisVelocitySensors is not null)
            foreach (var axisVelocitySensor in _axisVelocitySensors)
            {
               if (Items.Contains(axisVelocitySensor))
               {
                  if (toBeRemoved.Contains(axisVelocitySensor))
                     toBeRemoved.Remove(axisVelocitySensor);
               }
               else
               {
                  if (!toBeAdded.Contains(axisVelocitySensor))
                     toBeAdded.Add(axisVelocitySensor);
               }
            }
         if (_rotationSpeedSensors is not null)
            foreach (var rotationSpeedSensor in _rotationSpeedSensors)
            {
               if (Items.Contains(rotationSpeedSensor))
               {
                  if (toBeRemoved.Contains(rotationSpeedSensor))
                     toBeRemoved.Remove(rotationSpeedSensor);
               }
               else
               {
                  if (!toBeAdded.Contains(rotationSpeedSensor))
                     toBeAdded.Add(rotationSpeedSensor);
               }
            }

         foreach (var item in toBeRemoved)
         {
            Remove(item);
            // The handler is detached so that a removed sensor no longer triggers updates.
            item.PropertyChanged -= new PropertyChangedEventHandler(sensor_PropertyChanged);
         }
         foreach (var item in toBeAdded)
         {
            var index = 0;
            // A sensor without a transducer interface goes to the end.
            if (item.TransducerInterface is null)
               index = Items.Count;
            else
            {
               // Counts the listed sensors that have an interface with a lower number, skipping
               // those without one, and stops at the first number equal to or higher. For example,
               // with A(1), B(none), C(3) and a new sensor numbered 2, A raises the index to 1, B
               // is skipped and C stops the loop, so the sensor lands at index 1, between A and B.
               for (var i = 0; i < Items.Count; i++)
               {
                  if (Items[i].TransducerInterface is not null)
                  {
                     // With equal numbers the new sensor goes before the existing one.
                     if (item.TransducerInterface.Number <= Items[i].TransducerInterface.Number)
                        break;
                     index++;
                  }
               }
            }
            // Subscribing before insertion means a sensor present in the list always has the
            // handler attached.
            item.PropertyChanged += new PropertyChangedEventHandler(sensor_PropertyChanged);
            Insert(index, item);
         }
      }

      /// <summary>
      /// Only TransducerInterface changes matter here, because that property decides where a sensor
      /// is placed.
      /// </summary>
      private void sensor_PropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         if (args.PropertyName == "TransducerInterface")
            updateList();
      }
   }
}
