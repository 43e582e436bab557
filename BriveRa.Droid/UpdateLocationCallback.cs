/*
 * Relays each fused-location result to the LocationUpdated handler after logging its latest
 * coordinates.
 */
using Android.Gms.Location;
using Android.Locations;
using NLog;
using System;

public class UpdateLocationCallback : LocationCallback
{
    readonly Logger Log = LogManager.GetCurrentClassLogger();

    public EventHandler<Location> LocationUpdated;

    public override void OnLocationResult(LocationResult result)
    {
        Log.Info($"Reception d'un résultat de localisation : lat : {result.LastLocation.Latitude} long : {result.LastLocation.Longitude}.");
        base.OnLocationResult(result);
        // Only LastLocation is passed on, so any other locations batched in the result are
        // dropped.
        this.LocationUpdated?.Invoke(this, result.LastLocation);
    }

}
