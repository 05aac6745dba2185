/*
 * Each frame, builds a three-line status from a BotController's total charge, per-battery health
 * and board health as rounded percentages, and passes it to a string event.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BotStatusText : MonoBehaviour {

    [Serializable]
    public class UnityEventString : UnityEngine.Events.UnityEvent<string> { };

    public BotController controlBoard;
    public UnityEventString statusTextEvent;

    // Update is called once per frame
    void Update() {
        var statusText = string.Empty;
        statusText += "Total battery charge: " + Mathf.Round(controlBoard.totalEnergy / controlBoard.initialCapacity * 100) + "%\n";
        // Batteries missing from the connected list show as Disconnected instead of a health
        // value.
        statusText += "Battery health: " + string.Join(" | ", controlBoard.batteries.Select(b =>
            controlBoard.connectedBatteries.Contains(b) ? Mathf.Round(b.health.health * 100) + "%" : "Disconnected"
        ).ToArray()) + "\n";
        statusText += "Control board health: " + Mathf.Round(controlBoard.health.health * 100) + "%";
        statusTextEvent.Invoke(statusText);
    }
}
