/*
 * Spawns particles from a definition into a container that holds up to a fixed number of them.
 * Each particle keeps its own copy of the definition, because every update writes its changing
 * speeds back into that copy. Each frame while on stage, a particle ages, moves and turns, and is
 * redrawn with scale, colour and alpha interpolated linearly over its lifetime. It is removed once
 * its age reaches the lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

// What one particle starts as; a particle takes a copy, so the same definition can be changed between particles.
public class NBParticleDefinition
{
    public FAtlasElement element;
    public float lifetime = 1f;
    public float x, y, speedX, speedY, accelX, accelY;
    public float startScale = 1f, endScale = 1f;
    public float rotation, rotSpeed, rotAccel;
    public Color startColor = Color.white, endColor = Color.white;
    public bool sinScaleY;

    public NBParticleDefinition(string elementName)
    {
        element = Futile.atlasManager.GetElementWithName(elementName);
    }

    internal NBParticleDefinition Copy()
    {
        // A shallow copy: the numbers and colours are copied, and the atlas element is shared.
        return (NBParticleDefinition)MemberwiseClone();
    }
}

// Particles that move, turn, scale and fade over their lifetime; the oldest go when it is full.
public class NBParticleSystem : FContainer
{
    class Particle
    {
        public NBParticleDefinition def;
        public FSprite sprite;
        public float age;
    }

    List<Particle> _particles = new List<Particle>();
    int _max;

    public NBParticleSystem(int maxParticles)
    {
        _max = maxParticles;
    }

    public void AddParticle(NBParticleDefinition pd)
    {
        // Particles are appended, so index 0 is the oldest and is the one dropped to make room.
        if (_particles.Count >= _max)
        {
            RemoveChild(_particles[0].sprite);
            _particles.RemoveAt(0);
        }
        Particle p = new Particle();
        p.def = pd.Copy();
        p.sprite = new FSprite(pd.element.name);
        p.sprite.SetPosition(pd.x, pd.y);
        p.sprite.rotation = pd.rotation;
        _particles.Add(p);
        AddChild(p.sprite);
        Draw(p);
    }

    public void HandleUpdate()
    {
        float dt = Time.deltaTime;
        // Walks a snapshot, so particles can be removed from the list inside the loop.
        foreach (Particle p in _particles.ToArray())
        {
            NBParticleDefinition d = p.def;
            p.age += dt;
            if (p.age >= d.lifetime)
            {
                RemoveChild(p.sprite);
                _particles.Remove(p);
                continue;
            }
            // The position moves with the current speed before the acceleration updates that
            // speed.
            p.sprite.x += d.speedX * dt;
            p.sprite.y += d.speedY * dt;
            d.speedX += d.accelX * dt;
            d.speedY += d.accelY * dt;
            p.sprite.rotation += d.rotSpeed * dt;
            d.rotSpeed += d.rotAccel * dt;
            Draw(p);
        }
    }

    static void Draw(Particle p)
    {
        NBParticleDefinition d = p.def;
        // t runs from 0 at spawn toward 1 at the end of life. Example: a scale from 1 to 0 is 0.5
        // halfway through.
        float t = p.age / d.lifetime;
        float scale = d.startScale + (d.endScale - d.startScale) * t;
        p.sprite.scaleX = scale;
        // sin(age * 10) swings between -1 and 1 about every 0.63 seconds, so the sprite squashes
        // and flips vertically.
        p.sprite.scaleY = d.sinScaleY ? scale * Mathf.Sin(p.age * 10f) : scale;
        Color c = new Color(d.startColor.r + (d.endColor.r - d.startColor.r) * t, d.startColor.g + (d.endColor.g - d.startColor.g) * t,
            d.startColor.b + (d.endColor.b - d.startColor.b) * t);
        p.sprite.color = c;
        // Alpha is set apart from the RGB colour, moving from the start colour's alpha to the end
        // colour's.
        p.sprite.alpha = d.startColor.a + (d.endColor.a - d.startColor.a) * t;
    }

    public override void HandleAddedToStage()
    {
        Futile.instance.SignalUpdate += HandleUpdate;
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        Futile.instance.SignalUpdate -= HandleUpdate;
        base.HandleRemovedFromStage();
    }
}
