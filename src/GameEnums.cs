/*
 * Declares the game's state values and the four move directions.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Advertisements;

public enum GameState { Initializing, Generating, Playing, Moving, Eliminating, Clear }
public enum MoveDriection { Up, Down, Left, Right };
