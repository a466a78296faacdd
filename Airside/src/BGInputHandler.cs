/*
 * Maps up to two simultaneous touches onto the two baggage vehicles, Lifty and Shifty, held by
 * BGGameManager. On Began, a finger takes the vehicle nearest its touch unless the other finger
 * already holds that vehicle, in which case it takes the other one. Moved touches are flattened
 * onto a fixed screen row and passed to MoveCar. Ended touches call StopMoving and clear that
 * finger's assignment. When no fingers remain, both assignments are emptied.
 */
using UnityEngine;

public class BGInputHandler : MonoBehaviour
{
    /// <summary>
    /// Read from the current screen height on each use. All touches are projected onto this screen row,
    /// so only horizontal finger position steers.
    /// </summary>
    private static float REDIRECT_Y_POSITION { get { return Screen.height * 0.25f; } }

    /// <summary>
    /// Index 0 is the vehicle driven by the first touch and index 1 by the second; null means that
    /// finger controls nothing.
    /// </summary>
    private BGVehicleControlable[] _touchIndexForVehicle = new BGVehicleControlable[2];

    //------------------------------------------------------------------------------------//

	private void Update()
    {
        HandleDeviceInput();
    }

    private void HandleDeviceInput()
    {
        int touchCount = Input.touchCount;

        // All touches ended
        if (touchCount == 0 && _touchIndexForVehicle.Length != 0)
        {
            // A fresh array clears both assignments, so the next touch starts unassigned.
            _touchIndexForVehicle = new BGVehicleControlable[2];
            return;
        }

        var firstTouch = Input.GetTouch(0);

        // On Touch Began - assign closest car for the 1st finger
        if (firstTouch.phase == TouchPhase.Began)
        {
            var closestCar = GetClosestCarWithScreenCoords(firstTouch.position);
            // Keeps the fingers on different vehicles. When the ray misses, closestCar is null: it
            // is stored if slot 1 holds a car, but if slot 1 is also empty, slot 0 keeps its old
            // value.
            if (closestCar != _touchIndexForVehicle[1])
            {
                _touchIndexForVehicle[0] = closestCar;
            }
            else
            {
                if (_touchIndexForVehicle[1] == BGGameManager.Instance.Shifty)
                    _touchIndexForVehicle[0] = BGGameManager.Instance.Lifty;
                else if (_touchIndexForVehicle[1] == BGGameManager.Instance.Lifty)
                    _touchIndexForVehicle[0] = BGGameManager.Instance.Shifty;
            }
        }
        // On Touch Moved - Move the assigned car for the first finger
        if (firstTouch.phase == TouchPhase.Moved)
        {
            Vector2 firstTouchPostion = firstTouch.position;
            // Only x steers; y is pinned to the same row used when picking cars.
            firstTouchPostion.y = REDIRECT_Y_POSITION;
            if (_touchIndexForVehicle[0] != null)
                _touchIndexForVehicle[0].MoveCar(firstTouchPostion);
        }
        if (firstTouch.phase == TouchPhase.Ended)
        {
            if (_touchIndexForVehicle[0] != null)
                _touchIndexForVehicle[0].StopMoving();
            _touchIndexForVehicle[0] = null;
        }

        // For Multi-touch
        if (touchCount > 1)
        {
            // If the first touch is ended
            if (firstTouch.phase == TouchPhase.Ended)
            {
                // assign the other touch to be touch one
                _touchIndexForVehicle[0] = _touchIndexForVehicle[1];
            }

            // After assigning the firstTouch variable, deal with the second touch
            var secondTouch = Input.GetTouch(1);
            // Mirrors the first-finger logic with the slots swapped, so the second finger never
            // takes the car the first finger holds.
            if (secondTouch.phase == TouchPhase.Began)
            {
                var closestCar = GetClosestCarWithScreenCoords(secondTouch.position);
                if (closestCar != _touchIndexForVehicle[0])
                {
                    _touchIndexForVehicle[1] = closestCar;
                }
                else
                {
                    if (_touchIndexForVehicle[0] == BGGameManager.Instance.Shifty)
                        _touchIndexForVehicle[1] = BGGameManager.Instance.Lifty;
                    else if (_touchIndexForVehicle[0] == BGGameManager.Instance.Lifty)
                        _touchIndexForVehicle[1] = BGGameManager.Instance.Shifty;
                }
            }
            if (secondTouch.phase == TouchPhase.Moved)
            {
                Vector2 secondTouchPosition = secondTouch.position;
                secondTouchPosition.y = REDIRECT_Y_POSITION;
                if (_touchIndexForVehicle[1] != null)
                    _touchIndexForVehicle[1].MoveCar(secondTouchPosition);
            }
            if (secondTouch.phase == TouchPhase.Ended)
            {
                if (_touchIndexForVehicle[1] != null)
                    _touchIndexForVehicle[1].StopMoving();
                _touchIndexForVehicle[1] = null;
            }
        }
    }

    /// <summary>
    /// Casts a ray through the touch's x on the fixed row and returns whichever vehicle is closer
    /// in 3D to the hit point. Equal distances choose Shifty, and a ray that hits nothing returns
    /// null.
    /// </summary>
    private BGVehicleControlable GetClosestCarWithScreenCoords(Vector3 screenCoords)
    {
        RaycastHit hit;
        Ray ray;

        screenCoords.y = REDIRECT_Y_POSITION;
        ray = Camera.main.ScreenPointToRay(screenCoords);
        if (Physics.Raycast(ray, out hit))
        {
            // Full 3D distances to each vehicle.
            var liftyDistance = Vector3.Distance(BGGameManager.Instance.Lifty.transform.position, hit.point);
            var shiftyDistance = Vector3.Distance(BGGameManager.Instance.Shifty.transform.position, hit.point);
            if (liftyDistance < shiftyDistance)
                return BGGameManager.Instance.Lifty;
            else
                return BGGameManager.Instance.Shifty;
        }

        return null;
    }
}
