/*
 * Runs a boss fight that repeatedly picks one of three attack patterns at random. Each pattern is
 * a coroutine that steers two PawController instances and fires pooled bullets. Each pattern ends
 * by waiting until both paws are back at their start points, so the next pick always begins from
 * the rest pose. Start plays the intro clip and launches the loop. DeadMeat, called from
 * FinalHealth.Dead, stops every coroutine and triggers the paws' death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FinalBoss : MonoBehaviour
{
    [Header("Configuration")]
    [SerializeField] float estrategyTime;

    [Header("Elements")]
    [SerializeField] protected BulletPool poolRef;
    [SerializeField] PawController leftPaw, rightPaw;
    [SerializeField] Transform leftTurret, rightTurret;
    [SerializeField] Transform leftWave, rightWave;
    [SerializeField] EnemyHealth enemyHealth;

    [SerializeField] AudioClip startClip;
    [SerializeField] AudioClip deathClip;
    private AudioSource audioSource;

    bool stillAlive;

    private void OnEnable() {
        if(!poolRef)
            poolRef = GameObject.Find("EnemyBulletPool").GetComponent<BulletPool>();
    }

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.PlayOneShot(startClip);

        stillAlive = true;
        StartCoroutine(EstrategyCoroutine());
    }

    void Update()
    {
        
    }

    IEnumerator EstrategyCoroutine() {
        while(stillAlive) {
            // The integer Random.Range returns 0 to 99. Values 0-39 choose the paw attack (40%),
            // 40-79 the turret attack (40%) and 80-99 the wave attack (20%).
            int mov = Random.Range(0, 100);

            if(mov < 40) {
                // Yielding an IEnumerator runs it as a nested coroutine and waits for it to
                // finish, so patterns never overlap.
                yield return PawAttack();
            } else if(mov < 80) {
                yield return TurretAttack();
            } else {
                yield return WaveAttack();
            }
        }
    }

    IEnumerator WaveAttack() {
        float timer = 0;
        leftPaw.speed = 5;
        rightPaw.speed = 5;

        // Each pass lasts 0.25 s and fires two bullets. For example, estrategyTime 3 gives 12
        // passes and 24 bullets.
        while(timer < estrategyTime) {
            leftPaw.ChangeObjective(leftWave);
            rightPaw.ChangeObjective(rightWave);

            BulletController b1 = poolRef.GetObjectFromPool();
            BulletController b2 = poolRef.GetObjectFromPool();

            b1.transform.position = rightTurret.position;
            b2.transform.position = leftTurret.position;

            b1.direction = Vector2.down;
            b2.direction = Vector2.down;

            // Tagging the bullets with the boss's EnemyHealth records the boss as their owner.
            b1.enemyOwner = enemyHealth;
            b2.enemyOwner = enemyHealth;

            yield return new WaitForSeconds(0.25f);

            timer += 0.25f;
        }

        // The speed is set back to 2 before the paws head home, which is also the value
        // TurretAttack restores.
        leftPaw.speed = 2;
        rightPaw.speed = 2;

        yield return WaitForReload();
    }

    IEnumerator TurretAttack() {
        float timer = 0;
        rightPaw.speed = 5;

        // Each pass waits 0.4 + 0.1 s, matching the 0.5 added to timer, so one bullet comes from
        // the right turret every half second.
        while(timer < estrategyTime) {
            rightPaw.SetFollowPlayer();
            // The left paw is sent at the player only while it rests at its start point, so it is
            // never retargeted mid-trip.
            if(leftPaw.initialLocated) {
                leftPaw.SetPlayerAsObjective();
            }

            yield return new WaitForSeconds(0.4f);

            BulletController bullet = poolRef.GetObjectFromPool();
            bullet.transform.position = rightTurret.position;
            bullet.direction = Vector2.down;

            yield return new WaitForSeconds(0.1f);
            timer += 0.5f;
        }

        // Clearing follow mode restores full 2D movement, and it lets the paw attack again,
        // because PawController ignores contact while followXPlayer is set.
        rightPaw.followXPlayer = false;
        rightPaw.speed = 2;

        yield return WaitForReload();
    }

    IEnumerator PawAttack() {
        // timer grows by 1 per pass and each pass takes 1 s, so a fractional estrategyTime rounds
        // up. For example, 2.5 gives 3 passes.
        for(float timer = 0; timer < estrategyTime; timer++) {
            if(leftPaw.initialLocated) {
                leftPaw.SetPlayerAsObjective();
            }

            yield return new WaitForSeconds(0.5f);

            if(rightPaw.initialLocated) {
                rightPaw.SetPlayerAsObjective();
            }

            yield return new WaitForSeconds(0.5f);
        }

        yield return WaitForReload();
    }

    IEnumerator WaitForReload() {
        leftPaw.ReturnToInitialPosition();
        rightPaw.ReturnToInitialPosition();

        // Polls every 0.1 s until both paws report initialLocated, which PawController updates
        // each frame.
        while(!leftPaw.initialLocated || !rightPaw.initialLocated) {
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void DeadMeat() {
        stillAlive = false;
        
        // Stops the strategy loop and any nested attack coroutine at once, rather than waiting for
        // the loop to check stillAlive.
        StopAllCoroutines();
        leftPaw.DestroyPaw();
        rightPaw.DestroyPaw();
    }
}
