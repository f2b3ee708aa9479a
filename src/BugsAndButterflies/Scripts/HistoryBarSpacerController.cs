/*
 * History-bar spacer entry; it uses the inherited show and remove animations unchanged.
 */
using UnityEngine;

public class HistoryBarSpacerController : HistoryBarItemController
{
}
