/*
 * Inherits everything unchanged from AdventureTileEmptyController and adds no members.
 */
using UnityEngine;

public class AdventureBoulderTile : AdventureTileEmptyController
{

}
