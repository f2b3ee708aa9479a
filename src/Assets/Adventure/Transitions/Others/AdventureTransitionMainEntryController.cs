/*
 * Main entry transition that uses the base transition behaviour unchanged.
 */
using UnityEngine;

public class AdventureTransitionMainEntryController : AdventureTransitionController
{
}
